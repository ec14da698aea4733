/*
 * Delivery settings whose devices appear as repeated device elements directly beneath it, with no
 * wrapping array element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteDeliverySettings
    {
        [XmlElement("device")]
        public List<RemoteDevice> Device { get; set; } = new List<RemoteDevice>();
    }
}
