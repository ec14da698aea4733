/*
 * XML-mapped alert reference, holding the id and auid elements as strings.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Model.Iws
{
    public class AlertData
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("auid")]
        public string Auid { get; set; }
    }
}
