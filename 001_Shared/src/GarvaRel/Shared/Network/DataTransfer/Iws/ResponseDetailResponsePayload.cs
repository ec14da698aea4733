/*
 * Reply with the response text, a count and the users who responded, read from user items inside a
 * users element. Count is taken as sent and is not computed from Users.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class ResponseDetailResponsePayload
    {
        [XmlElement("response")]
        public string Response { get; set; }

        [XmlElement("count")]
        public int Count { get; set; }

        [XmlArray("users")]
        [XmlArrayItem("user")]
        public List<RemoteRespondedUser> Users { get; set; } = new List<RemoteRespondedUser>();
    }
}
