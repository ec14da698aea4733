/*
 * Distribution list target read entirely from XML attributes; IsBlocked is kept as the raw
 * attribute string, not as a bool.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network
{
    public class RemoteDistributionListTarget
    {
        [XmlAttribute("commonname")]
        public string CommonName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("isBlocked")]
        public string IsBlocked { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }
    }
}
