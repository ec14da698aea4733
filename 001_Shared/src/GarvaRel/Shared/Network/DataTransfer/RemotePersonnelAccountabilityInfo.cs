/*
 * Accountability event attached to an alert: id, type, title, description, target, and event start
 * and end times as longs.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemotePersonnelAccountabilityInfo
    {
        public string Id { get; set; }
        public string AlertType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public long EventTime { get; set; }
        public long EventEndTime { get; set; }
        public string Target { get; set; }
    }
}
