/*
 * Ties a status-bearing event to a Report stored in its own table and linked by ReportId, exposing
 * the report's location and media as the event's own. Before each insert the report is inserted or
 * replaced and its Id is copied into ReportId. After a delete the report row is removed, and after
 * a load it is fetched again by ReportId. Three timestamps record sends with and without location
 * and updates with location; each setter tags a DateTime of Unspecified kind as UTC.
 */
using System;
using System.Linq;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Utils;
using SQLite;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     Event that has an associated report and can be changed, i.e. new medias can be added, user statuses can be changed
    ///     etc. User's events - checkin or report - fall into this category.
    /// </summary>
    public abstract class EventWithReport : EventWithStatus, IEventWithMedia, IEventWithLocation
    {
        /// <summary>
        ///     Time when an event was sent with location. It will be 0 if event was never sent with location.
        /// </summary>
        private DateTime eventTimeWithLocation { get; set; } = DateTime.MinValue;

        private DateTime eventTimeWithoutLocation { get; set; } = DateTime.MinValue;

        /// <summary>
        ///     Time when an event was updated with location(e.g. updated a recent location). It will be 0 if event was never
        ///     updated with location.
        /// </summary>
        private DateTime eventUpdateWithLocation { get; set; } = DateTime.MinValue;

        protected EventWithReport()
        {
        }

        /// <summary>
        /// Returns false for a null Report. Location, HasMedia and HasFailedMedia read Report
        /// directly and need it to be set.
        /// </summary>
        public bool HasLocation => Report == null ? false : Report.Location != null;

        [Ignore]
        public LocationPod Location
        {
            get
            {
                return Report.Location;
            }
            set
            {
                Report.Location = value;
            }
        }

        /// <summary>
        /// Ignored by SQLite. Events with reports are not removed when sending is cancelled.
        /// </summary>
        [Ignore]
        public override bool ShouldRemoveOnCancel => false;

        public bool HasMedia => Report.Media.Count > 0;

        [Ignore] public Report Report { get; set; }

        public int ReportId { get; set; }

        /// <summary>
        /// A null Report, a null media list or a null entry counts as not in progress.
        /// </summary>
        public bool HasMediaInProgress => Report == null || Report.Media == null ? false : Report.Media.Any(x => x != null ? x.Status == MediaStatus.InProgress : false);

        public bool HasFailedMedia => Report.Media.Any(x => x.Status == MediaStatus.Failed);

        public DateTime EventTimeWithLocation
        {
            get => eventTimeWithLocation;
            set
            {
                // An Unspecified 14:30 is relabelled 14:30 UTC without shifting the clock value.
                // Local and Utc values are stored unchanged.
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    eventTimeWithLocation = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                }
                else
                {
                    eventTimeWithLocation = value;
                }
            }
        }
        public DateTime EventTimeWithoutLocation
        {
            get => eventTimeWithoutLocation;
            set
            {
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    eventTimeWithoutLocation = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                }
                else
                {
                    eventTimeWithoutLocation = value;
                }
            }
        }
        public DateTime EventUpdateWithLocation
        {
            get => eventUpdateWithLocation;
            set
            {
                if (value.Kind == DateTimeKind.Unspecified)
                {
                    eventUpdateWithLocation = DateTime.SpecifyKind(value, DateTimeKind.Utc);
                }
                else
                {
                    eventUpdateWithLocation = value;
                }
            }
        }

        protected EventWithReport(int organizationId, Report report) : base(organizationId)
        {
            Report = report;
            Start = DateTime.UtcNow;
        }

        public override void BeforeInsert(ISQLiteConnectionWrapper db)
        {
            base.BeforeInsert(db);
            // Locking this instance excludes any other code locked on the same event object while
            // the report is written and its Id copied.
            lock (this)
            {
                // On a repeated insert, InsertOrReplace rewrites the existing report row instead
                // of adding a second one.
                db.InsertOrReplace(Report);
                ReportId = Report.Id;
            }
        }

        public void DeleteAssociations(ISQLiteConnectionWrapper db)
        {
            if (Report == null)
            {
                return;
            }
            db.Delete(Report);
            ReportId = 0;
        }

        public override void AfterDelete(ISQLiteConnectionWrapper db)
        {
            // Unlike in BeforeInsert and AfterLoad, the report is removed before the base hook
            // runs.
            DeleteAssociations(db);
            base.AfterDelete(db);
        }

        public override void AfterLoad(ISQLiteConnectionWrapper db)
        {
            base.AfterLoad(db);
            // ReportId 0 means there is no linked report, so Report keeps its current value.
            if (ReportId == 0)
            {
                return;
            }
            Report = db.Find<Report>(r => r.Id == ReportId);
        }
    }
}
