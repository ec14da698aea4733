/*
 * Reply to a publish, carrying the alert element read as AlertData.
 */
using System.Xml.Serialization;
using GarvaRel.Shared.Model.Iws;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class PublishResponsePayload
    {
        [XmlElement("alert")]
        public AlertData Alert { get; set; }
    }
}
