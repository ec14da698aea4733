/*
 * Root response element; an error can sit here or inside the payload, which has its own error and
 * ok elements.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    [XmlRoot("response")]
    public class IwsResponse<T>
    {
        [XmlElement("error")]
        public ErrorResponse Error { get; set; }

        [XmlElement("payload")]
        public IwsResponsePayload<T> Payload { get; set; }
    }
}
