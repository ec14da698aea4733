using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// Tracking summary for alert.
    /// for building the DTO objects for ReceiveTrackingResponse
    /// Xml attributes meant for serializing the DTO objects which has to be consumed by IWS backend API's
    /// </summary>
    public class RemoteTrackingSummary
    {
        /// <summary>
        /// Written inside a wrapper, for example &lt;responses&gt;&lt;response
        /// index="2"&gt;5&lt;/response&gt;&lt;/responses&gt; for index 2 with count 5.
        /// </summary>
        [XmlArray("responses")]
        [XmlArrayItem("response")]
        public List<RemoteResponseTracking> ResponseCounts { get; set; }

        /// <summary>
        /// Missing count elements read as 0.
        /// </summary>
        [XmlElement("targeted")]
        public int Targeted { get; set; }

        [XmlElement("sent")]
        public int Sent { get; set; }

        [XmlElement("ack")]
        public int Acknowledged { get; set; }

        [XmlElement("noResponse")]
        public int NoResponse { get; set; }
    }

    public class RemoteResponseTracking
    {
        [XmlAttribute("index")]
        public int Index { get; set; }

        [XmlText]
        public int Count { get; set; }
    }

    /// <summary>
    /// This class shares its name with Model.ResponseOption, so importing both namespaces makes the
    /// name ambiguous.
    /// </summary>
    public class ResponseOption
    {
        [XmlElement("responseText")]
        public string ResponseText { get; set; }
        /// <summary>
        /// These two have no attribute and serialize under their property names.
        /// </summary>
        public string CallBridgeNumber { get; set; }
        public string PassCode { get; set; }
    }
}
