/*
 * Carries the error part of an XML reply: a numeric id, a description and extra detail, each read
 * from its own element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class ErrorResponse
    {
        [XmlElement("id")]
        public int Id { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("moreData")]
        public string MoreData { get; set; }
    }
}
