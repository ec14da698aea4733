/*
 * An emergency event carrying a report, marked when it came from the BLE button; it stays
 * updatable for its first hour while in progress or completed.
 */
using System;
using System.Threading.Tasks;
using SQLite;

namespace GarvaRel.Shared.Model
{
    public class EmergencyEvent : EventWithReport
    {
        private bool showSettings = true;

        const long OneHoure = 60 * 60 * 1000;

        public override EventType Type => EventType.Emergency;
        
        /// <summary>
        /// Needs under 60 minutes since Start and a Completed or InProgress status: 59 minutes in
        /// gives true, 61 gives false.
        /// </summary>
        public bool CanUpdate => TimePassed.TotalMinutes < 60 && (Status == UserEventStatus.Completed || Status == UserEventStatus.InProgress);
        
        public bool ShowSettings
        {
            get
            {
                // Side effect: only the first read while CanUpdate holds returns true, because it
                // clears the flag.
                if (CanUpdate && showSettings)
                {
                    showSettings = false;

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Measured from DateTime.UtcNow, so Start must hold UTC.
        /// </summary>
        public TimeSpan TimePassed => DateTime.UtcNow.Subtract(Start);

        public string EventCategoryTitle { get; set; }
        public bool IsEventFromBLEButton { get; set; }
        
        [Ignore]
        public Task SendTask { get; set; }

        public EmergencyEvent(int organizationId, Report report, bool isEmergencyFromBLEButton) : base(organizationId, report)
        {
            IsEventFromBLEButton = isEmergencyFromBLEButton;
        }

        public EmergencyEvent() { }
    }
}
