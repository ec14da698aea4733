/*
 * Tracking data for an alert: a summary element plus response options. The options list has no
 * initializer, so it stays null when the element is absent.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteAlertTracking
    {
        [XmlElement("trackingSummary")]
        public RemoteTrackingSummary TrackingSummary { get; set; }

        [XmlArray("responseOptions")]
        [XmlArrayItem("responseOption")]
        public List<ResponseOption> ResponseOptions { get; set; }
    }
}
