/*
 * Presents a tracking event's details: sender, start or stop title, start time, location and, for
 * start events, a description of the tracking interval and the scheduled end.
 */
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using Res;

namespace GarvaRel.Shared.ViewModel
{
    public class TrackMeDetailsViewModel : BaseEventDetailViewModel<TrackingEvent>
    {
        TrackingEvent trackingEvent;
        readonly OrganizationConnection orgConnection;
        public string FromName => trackingEvent.OriginatorText;

        /// <summary>
        /// Any event type other than Start is titled as stopped tracking.
        /// </summary>
        public string Title => (trackingEvent.TrackingEventType != TrackingEventType.Start) ? Res.strings.stopped_tracking : Res.strings.started_tracking;

        public string TimeStamp => trackingEvent.Start.ToLocalizedString();

        public TrackMeDetailsViewModel(TrackingEvent trackingEvent, OrganizationConnection org)
            : base(trackingEvent)
        {
            this.trackingEvent = trackingEvent;
            orgConnection = org;
        }

        public LocationPod Location => trackingEvent.Location;

        public string StartDescription
        {
            get
            {
                if(trackingEvent.TrackingEventType == TrackingEventType.Start)
                {
                    // An explicit message replaces the generated interval text.
                    if(trackingEvent.Message != null)
                    {
                        return trackingEvent.Message;
                    }
                    else
                    {
                        var interval = trackingEvent.TrackingInterval;
                        // Zero means the event carries no interval, so the organization's
                        // configured interval is used.
                        if(interval == 0)
                        {
                            interval = orgConnection.Configuration.TrackingInterval;
                        }
                        var finishTime = trackingEvent.ScheduledFinishTime;
                        var finishString = (trackingEvent.ScheduledFinishTime == System.DateTime.MaxValue)? Res.strings.stopped : finishTime.ToLocalizedString();
                        // The interval is divided by 60 with integer division, e.g. 300 becomes 5
                        // and 90 becomes 1; a finish time of DateTime.MaxValue shows the stopped
                        // text instead of a time.
                        return string.Format(Res.strings.tracking_user_format,(interval/60), finishString);
                    }
                }
                return "";
            }
        }

        public void UpdateEvent(IEvent ev)
        {
            // Both the inherited ev field and the local copy are replaced; an argument that is not
            // a TrackingEvent sets both to null.
            this.ev = ev as TrackingEvent;
            this.trackingEvent = ev as TrackingEvent;
        }
    }
}
