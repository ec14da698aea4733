// Location tracking an administrator schedules for users: each start, update or delete of a schedule reaches the users'
// devices as an alert of type LOCATION_TRACKING whose body is the schedule (JSON), fetched on their next poll. While a
// schedule runs, the devices send their position every Interval minutes (api/events/usertrackingevent).
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace GarvaRel.Stubs.Server
{
    public class LocationTrackingSchedule
    {
        public int ScheduleId { get; set; }
        // Minutes between two positions.
        public int Interval { get; set; }
        // The users' devices track even when a user had switched tracking off.
        public bool EnforceAdminPreference { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public partial class Store
    {
        // scheduleEvent: start, update or delete.
        public AlertMessage SendLocationTrackingSchedule(string scheduleEvent, LocationTrackingSchedule schedule, IEnumerable<User> users)
        {
            var body = JsonSerializer.Serialize(new Dictionary<string, object>
            {
                { "Event", scheduleEvent },
                { "ScheduleId", schedule.ScheduleId },
                { "Interval", schedule.Interval },
                { "EnforceAdminPreference", schedule.EnforceAdminPreference ? "Y" : "N" },
                { "StartDate", DateTime.SpecifyKind(schedule.StartDate.ToUniversalTime(), DateTimeKind.Utc) },
                { "EndDate", DateTime.SpecifyKind(schedule.EndDate.ToUniversalTime(), DateTimeKind.Utc) }
            });
            var end = schedule.EndDate.ToUniversalTime();
            var alert = AddAlert(new AlertMessage
            {
                AlertType = "LOCATION_TRACKING",
                Title = $"Location tracking schedule {schedule.ScheduleId} ({scheduleEvent})",
                Body = body,
                End = end > DateTime.UtcNow ? new DateTimeOffset(end, TimeSpan.Zero) : default
            });
            DeliverAlert(alert, users);
            return alert;
        }
    }
}
