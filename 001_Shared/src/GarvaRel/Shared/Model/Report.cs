/*
 * Report row saved through SQLite hooks. Its location goes into its own table before the report
 * and is linked by LocationId. Media rows are inserted after the report and linked by ReportId.
 * Load and delete follow the same two links.
 */
using System;
using SQLite;
using System.Linq.Expressions;
using GarvaRel.Shared.Db;
using System.Collections.Generic;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.Model
{
    [Table("report")]
    public class Report : EntityWithAssociations
    {
        public string RemoteId { get; set; }
        public int LocationId { get; set; }
        public string CategoryId { get; set; }
        public string CategoryType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string PhoneNumber { get; set; }
        
        [Ignore]
        public LocationPod Location { get; set; }
        [Ignore]
        public List<ReportMediaInfo> Media { get; set; }

        /// <summary>
        /// The message must be non-null because it is trimmed; Media starts empty so AfterInsert
        /// has a list to walk.
        /// </summary>
        public Report(EventCategory category, string message, LocationPod location = null)
        {
            CategoryId = category.RemoteId;
            CategoryType = category.Type;
            Media = new List<ReportMediaInfo>();
            Message = message.Trim();
            Location = location;
	        Title = category.Title;
        }

        public Report()
        {
        }

        public override void BeforeInsert(ISQLiteConnectionWrapper db)
        {
            base.BeforeInsert(db);
            // Inserting the location first gives it an Id that can be stored in LocationId before
            // the report row is written.
            if (Location != null)
            {
                db.Insert(Location);
                LocationId = Location.Id;
            }
        }

        public override void AfterInsert(ISQLiteConnectionWrapper db)
        {
            // ReportId can only be set here, because the report's own Id exists only after its
            // insert.
            Media.ForEach(m => { m.ReportId = Id; });
            db.InsertOrReplaceAll(Media);
        }

        public override void AfterDelete(ISQLiteConnectionWrapper db)
        {
            DeleteAssociations(db);
            base.AfterDelete(db);
        }

        private void DeleteAssociations(ISQLiteConnectionWrapper db)
		{
            // LocationId 0 means no linked location; it is reset after the delete so the object no
            // longer points at a removed row.
            if (LocationId != 0)
            {
                db.DeleteAll<LocationPod>(l => l.Id == LocationId);
                LocationId = 0;
            }
            db.DeleteAll(Media);
		}

		public override void AfterLoad(ISQLiteConnectionWrapper db)
		{
			base.AfterLoad(db);
            if (LocationId != 0)
            {
			    Location = db.Find<LocationPod>(l => l.Id == LocationId);
            }
		    // Media is rebuilt from the table on every load, replacing whatever list was held.
		    Media = new List<ReportMediaInfo>(db.FindAll<ReportMediaInfo>(m => m.ReportId == Id));
		}

		public override string ToString()
		{
			return string.Format("[Report: RemoteId={0}, LocationId={1}, EventCategoryId={2}, Title={3}, Message={4}, PhoneNumber={5}, Location={6}, Media={7}, Category={8}]", 
				this.RemoteId, this.LocationId, this.CategoryId, this.Title, this.Message, this.PhoneNumber, Location, Media, CategoryType);
		}
	}
}
