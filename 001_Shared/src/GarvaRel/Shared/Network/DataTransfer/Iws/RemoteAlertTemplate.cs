/*
 * Alert content sent with a publish: header, body, type, severity and URL as elements, plus the
 * response options and delivery settings below.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteAlertTemplate
    {
        [XmlElement("header")]
        public string Header { get; set; }

        [XmlElement("body")]
        public string Body { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }

        [XmlElement("severity")]
        public string Severity { get; set; }

        [XmlElement("url")]
        public string Url { get; set; }

        /// <summary>
        /// Starts empty, but the publish constructor may replace it with null, and XmlSerializer
        /// writes no element for a null member.
        /// </summary>
        [XmlArray("responseOptions")]
        [XmlArrayItem("responseOption")]
        public List<ResponseOption> ResponseOptions { get; set; } = new List<ResponseOption>();

        /// <summary>
        /// Defaults to an empty settings object, so an empty deliverySettings element is written
        /// unless the value is set to null.
        /// </summary>
        [XmlElement("deliverySettings")]
        public RemoteDeliverySettings DeliverySettings { get; set; } = new RemoteDeliverySettings();
    }
}
