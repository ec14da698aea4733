/*
 * Reply to LOGIN, carrying the session id from the sessionId element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class LoginResponsePayload
    {
        [XmlElement("sessionId")]
        public string SessionId { get; set; }
    }
}
