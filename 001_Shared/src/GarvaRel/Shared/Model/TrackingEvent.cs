/*
 * Tracking event with a scheduled finish time, an interval and the last reported location time.
 * Start and stop events come from the two constructors, and stopped events sort ahead of others
 * when the base comparison ties.
 */
using System;
using System.Net.NetworkInformation;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;
using Newtonsoft.Json;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public class TrackingEvent : EventWithLocation
    {
        public string Message { get; set; }

        public override EventType Type
        {
            get { return EventType.Tracking; }
        }

        /// <summary>
        /// Returns zero once the finish time has passed (the finish time minus itself) and the
        /// remaining time otherwise; an open-ended event at MaxValue yields a very large span.
        /// </summary>
        public TimeSpan GetTimeLeft()
        {
            return DateTime.UtcNow > ScheduledFinishTime ? ScheduledFinishTime - ScheduledFinishTime : ScheduledFinishTime - DateTime.UtcNow;
        }

        public override int CompareTo(OrganizationRelatedEvent other)
        {
            var result = base.CompareTo(other);
            // Only breaks ties from the base ordering: a stopped event compares before a
            // non-stopped one, and two stopped or two non-stopped events stay equal.
            if (result == 0)
            {
                var trackingOther = other as TrackingEvent;
                if (trackingOther != null)
                {
                    if (this.TrackingEventType == TrackingEventType.TrackingStopped && trackingOther.TrackingEventType != TrackingEventType.TrackingStopped)
                    {
                        result = -1;
                    }
                    else if (trackingOther.TrackingEventType == TrackingEventType.TrackingStopped && this.TrackingEventType != TrackingEventType.TrackingStopped)
                    {
                        result = 1;
                    }
                }
            }
            return result;
        }

        public TrackingEventType TrackingEventType { get; set; }

        /// <summary>
        /// SQLite stores the finish time through this long using ToBinary, which keeps the DateTime
        /// kind, while ScheduledFinishTime itself is ignored by the mapper.
        /// </summary>
        public long _ScheduledFinishTimeBinary
        {
            get { return ScheduledFinishTime.ToBinary(); } 
            set { ScheduledFinishTime = DateTime.FromBinary(value); }
        }

        [Ignore]
        public DateTime ScheduledFinishTime { get; set; }
       

        public int TrackingInterval { get; set; }

        [Ignore]
        public LocationPod LastRecoredLocation { get; set; }

        public DateTime LastReportedLocationTime { get; set; }

        public override bool ShouldRemoveOnCancel => false;

        public TrackingEvent()
        {

        }

        public TrackingEvent(int organizationId, TimeSpan duration)
            : base(organizationId)
        {
            TrackingEventType = TrackingEventType.TrackingStarted;
            // A zero duration means no end and maps to DateTime.MaxValue; otherwise the finish is
            // Start plus the duration, so a 10:00 start with 30 minutes gives 10:30.
            ScheduledFinishTime = duration == TimeSpan.Zero ? DateTime.MaxValue : Start + duration;
        }

        public TrackingEvent(int organizationId, DateTime lastLocationReport)
            : base(organizationId)

        {
            LastReportedLocationTime = lastLocationReport;
            TrackingEventType = TrackingEventType.TrackingStopped;
        }
    }
}
