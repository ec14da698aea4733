/*
 * Record of one accountability item: its remote id, title, description, type, target, and start
 * and end times.
 */
using System;

namespace GarvaRel.Shared.Model
{
    public class PersonnelAccountabilityInfo
    {
        public string RemoteId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Target { get; set; }
        public DateTime When { get; set; }
        public DateTime EventEndTime { get; set; }
    }
}
