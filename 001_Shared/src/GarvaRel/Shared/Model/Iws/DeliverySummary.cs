/*
 * Delivery counts for one alert, with per-response counts. Responded just returns Acknowledged
 * under another name.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Model.Iws
{
    public class DeliverySummary
    {
        public int Targeted { get; set; }
        public int Sent { get; set; }
        public int Acknowledged { get; set; }
        public int NoResponse { get; set; }
        public List<ResponseCount> ResponseCounts { get; set; }

        public int Responded => Acknowledged;
    }
}
