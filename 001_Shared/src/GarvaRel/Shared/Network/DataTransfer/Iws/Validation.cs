/*
 * Credentials placed in a request. The constructor's flag puts the single string into AccessToken
 * or SessionId and leaves the other null, so only one of the two elements is written.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class Validation
    {
        public Validation()
        {
        }

        public Validation(string sessionIdOrAccessToken, bool isAccessToken)
        {
            if (isAccessToken)
                AccessToken = sessionIdOrAccessToken;
            else
                SessionId = sessionIdOrAccessToken;
        }

        [XmlElement("sessionId")]
        public string SessionId { get; set; }

        [XmlElement("accessToken")]
        public string AccessToken { get; set; }
    }
}
