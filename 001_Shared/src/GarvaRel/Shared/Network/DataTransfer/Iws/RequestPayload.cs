/*
 * Base of the payloads that IwsRequest carries. It supplies the action and subAction attributes,
 * which subclasses fix through the protected constructor.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public abstract class RequestPayload
    {
        protected RequestPayload()
        {
        }

        protected RequestPayload(string action, string subAction)
        {
            Action = action;
            SubAction = subAction;
        }

        [XmlAttribute("action")]
        public string Action { get; set; }

        [XmlAttribute("subAction")]
        public string SubAction { get; set; }
    }
}
