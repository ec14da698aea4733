/*
 * Wraps a TrackingEvent for its list cell, exposing its tracking state, a location flag and a
 * localized title.
 */
using GarvaRel.Shared.Model;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class TrackingCellViewModel:BaseCellViewModel
    {
        public TrackingCellViewModel(TrackingEvent ev)
            : base(ev)
        {
            UpdateEvent(ev);
        }

        public void UpdateEvent(TrackingEvent ev)
        {
            trackingEvent = ev;
        }

        #region Properties
        private TrackingEvent trackingEvent;
        public TrackingEventType EventTrackingStatus
        {
            get { return trackingEvent.TrackingEventType; }
        }

        public string Title
        {
            // A Start event shows the started-tracking text; every other tracking type shows the
            // stopped-tracking text.
            get { return EventTrackingStatus == TrackingEventType.Start ? Res.strings.started_tracking : Res.strings.stopped_tracking; }
        }

        public bool HasLocation { get { return trackingEvent.HasLocation; } }
#endregion
    }
}
