/*
 * Root request element: a vpsId attribute, a validation element carrying the session id or access
 * token, and a payload whose action attributes come from RequestPayload.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    [XmlRoot("request")]
    public class IwsRequest<T> where T : RequestPayload
    {
        /// <summary>
        /// Parameterless constructor that XmlSerializer needs to build the object.
        /// </summary>
        public IwsRequest()
        {
        }

        public IwsRequest(string vpsId)
        {
            VpsId = vpsId;
        }

        [XmlAttribute("vpsId")]
        public string VpsId { get; set; }

        [XmlElement("validation")]
        public Validation Validation { get; set; }

        [XmlElement("payload")]
        public T Payload { get; set; }
    }
}
