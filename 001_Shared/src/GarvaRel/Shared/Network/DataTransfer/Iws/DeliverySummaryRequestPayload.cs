/*
 * Request payload for an alert's delivery summary. It passes "GET-DELIVERY-SUMMARY" and an empty
 * string to RequestPayload and serializes the alert id as the alertId XML element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class DeliverySummaryRequestPayload : RequestPayload
    {
        public DeliverySummaryRequestPayload()
        {
        }

        public DeliverySummaryRequestPayload(string alertId) : base("GET-DELIVERY-SUMMARY", "")
        {
            AlertId = alertId;
        }

        [XmlElement("alertId")]
        public string AlertId { get; set; }
    }
}
