/*
 * GET-RESPONSE-DETAIL request naming an alert id, a response id and a fields string, each sent as
 * its own element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class ResponseDetailRequestPayload : RequestPayload
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer; it leaves Action and SubAction null.
        /// </summary>
        public ResponseDetailRequestPayload()
        {
        }

        public ResponseDetailRequestPayload(string alertId, string responseId, string fields) : base("GET-RESPONSE-DETAIL", "")
        {
            AlertId = alertId;
            ResponseId = responseId;
            Fields = fields;
        }

        [XmlElement("alertId")]
        public string AlertId { get; set; }

        [XmlElement("responseId")]
        public string ResponseId { get; set; }

        [XmlElement("fields")]
        public string Fields { get; set; }
    }
}
