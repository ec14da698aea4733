/*
 * XML response with the alert tracking entries as alert items inside an alerts element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class DeliverySummaryResponsePayload
    {
        [XmlArray("alerts")]
        [XmlArrayItem("alert")]
        public List<RemoteAlertTracking> Alerts { get; set; }
    }
}
