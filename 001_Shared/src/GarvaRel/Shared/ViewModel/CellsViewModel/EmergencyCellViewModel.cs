/*
 * Presents an emergency event in a list cell: its status, location and media flags, a relative
 * time, and titles chosen by status. UpdateEvent stores the event and computes the two media flags
 * from it. Calling it again with a newer event refreshes those flags. Every other property reads
 * the stored event each time it is accessed.
 */
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class EmergencyCellViewModel : BaseCellViewModel
    {
        private EmergencyEvent emergencyEvent;
        public bool IsMediaInProgress { get; private set; }
        public bool IsFailedMedia { get; private set; }

        public EmergencyCellViewModel(EmergencyEvent eventWithReport) : base(eventWithReport)
        {
            // The event is stored here, before any property can read it. Without this call the
            // getters would have no event to read.
            UpdateEvent(eventWithReport);
		}

        public void UpdateEvent( EmergencyEvent ev )
        {
			emergencyEvent = ev;
            // Media upload state counts only once the event itself is Completed. For example, an
            // InProgress event whose media is still uploading gives false for both flags.
            IsMediaInProgress = emergencyEvent.Status == UserEventStatus.Completed && emergencyEvent.HasMediaInProgress;
            IsFailedMedia = emergencyEvent.Status == UserEventStatus.Completed && emergencyEvent.HasFailedMedia;
        }

        public UserEventStatus Status
        {
            get
            {
                return emergencyEvent.Status;
            }
        }

        public bool HasLocation
        {
            get
            {
                return emergencyEvent.HasLocation;
            }
        }

        public bool HasMedia
        {
            get
            {
                // HasMedia alone is not enough. At least one report media item must be an image or
                // a video, so a report that holds only other media types gives false.
                return emergencyEvent.HasMedia && emergencyEvent.Report.Media.Exists((ReportMediaInfo a) => a.Type == MediaType.Image || a.Type == MediaType.Video);
            }
        }

        public bool ShowBLEButtonEmergencyIcon
        {
            get
            {
                return emergencyEvent.IsEventFromBLEButton;
            }
        }

        /// <summary>
        /// This is the relative time since the last update, not since the start.
        /// </summary>
        public string TimeStamp { get { return emergencyEvent.LastUpdateTime.ToTimeSinceString();}}

        public string EventHeaderTitle
        {
            get
            {
                // Statuses with no case here, such as Cancelled, fall through to an empty title.
                switch (emergencyEvent.Status) {
                case UserEventStatus.InProgress:
                    return Res.strings.reporting_an_emergency;
                case UserEventStatus.Failed:
                    return Res.strings.emergency_failed;
                case UserEventStatus.Completed:
                    return Res.strings.emergency_message_sent;
                }
                return string.Empty;
            }
        }

        public string EventTitle
        {
            get
            {
                // This uses the same status-to-text mapping as EventHeaderTitle, and statuses with
                // no case also give an empty string.
                switch (emergencyEvent.Status)
                {
                    case UserEventStatus.InProgress:
                        return Res.strings.reporting_an_emergency;
                    case UserEventStatus.Failed:
                        return Res.strings.emergency_failed;
                    case UserEventStatus.Completed:
                        return Res.strings.emergency_message_sent;
                }
                return string.Empty;
            }
        }
    }
}
