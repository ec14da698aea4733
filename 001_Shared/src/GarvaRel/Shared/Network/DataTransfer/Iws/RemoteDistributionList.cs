/*
 * One distribution list read from XML, with its id, name, common name and type all kept as
 * strings.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteDistributionList
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("commonName")]
        public string CommonName { get; set; }

        [XmlElement("type")]
        public string Type { get; set; }
    }
}
