/*
 * Processing window given by start and end offsets plus a target quality; ReportMediaInfo stores
 * it as a JSON column.
 */
using System;
using GarvaRel.Shared.Media;

namespace GarvaRel.Shared.Model
{
    public class ProcessingInfo
    {
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public MediaQuality Quality { get; set; }

        public ProcessingInfo() { }

        public ProcessingInfo(MediaQuality quality)
        {
            Quality = quality;
        }
    }
}
