/*
 * Summary of a scenario read from XML, with id, name, alert title, common name and description
 * each held as a string element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteScenarioSummary
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("alertTitle")]
        public string AlertTitle { get; set; }

        [XmlElement("commonName")]
        public string CommonName { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
    }
}
