/*
 * LOGIN request payload that sends the username and password as plain elements. The parameterless
 * constructor leaves Action and SubAction null, so XmlSerializer can fill them in.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class LoginRequestPayload : RequestPayload
    {
        public LoginRequestPayload()
        {
        }

        public LoginRequestPayload(string username, string password) : base("LOGIN", "")
        {
            Username = username;
            Password = password;
        }

        [XmlElement("username")]
        public string Username { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }
    }
}
