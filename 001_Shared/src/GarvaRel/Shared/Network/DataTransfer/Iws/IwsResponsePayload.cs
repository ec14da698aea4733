/*
 * Response payload whose error and ok elements are read separately; the ok element wraps the typed
 * result.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class IwsResponsePayload<T>
    {
        [XmlElement("error")]
        public ErrorResponse Error { get; set; }

        [XmlElement("ok")]
        public IwsOkResponse<T> Ok { get; set; }
    }
}
