/*
 * Adds an optional LocationPod to a status-bearing event and keeps it in its own table, linked
 * through LocationId. The database hooks keep the two rows in step. Before each insert, any
 * previously linked pod row is deleted and the current Location is inserted fresh. After a delete,
 * the linked pod is removed, and after a load it is looked up again by LocationId.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     Event that is associated with location pod and knows how to handle it
    /// </summary>
    public abstract class EventWithLocation : EventWithStatus, IEventWithLocation
    {
        protected EventWithLocation(int organizationId) : base(organizationId)
        {
        }

        protected EventWithLocation()
        {
        }

        public bool HasLocation => Location != null;

        /// <summary>
        /// Ignored by SQLite, so only LocationId is stored on the event row, and Location must be
        /// reloaded through AfterLoad.
        /// </summary>
        [Ignore] public LocationPod Location { get; set; }

        public int LocationId { get; set; }

        private void DeleteAssociations(ISQLiteConnectionWrapper db)
        {
            if (LocationId == 0)
            {
                return;
            }
            db.DeleteAll<LocationPod>(l => l.Id == LocationId);
            LocationId = 0;
        }

        public override void BeforeInsert(ISQLiteConnectionWrapper db)
        {
            base.BeforeInsert(db);
            DeleteAssociations(db);
            if (Location == null)
            {
                return;
            }
            db.Insert(Location);
            LocationId = Location.Id;
        }

        public override void AfterDelete(ISQLiteConnectionWrapper db)
        {
            base.AfterDelete(db);
            DeleteAssociations(db);
        }

        public override void AfterLoad(ISQLiteConnectionWrapper db)
        {
            base.AfterLoad(db);
            Location = db.Find<LocationPod>(l => l.Id == LocationId);
        }
    }
}
