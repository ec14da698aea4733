/*
 * Success branch of a reply, holding the typed result from its responsePayload element.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class IwsOkResponse<T>
    {
        [XmlElement("responsePayload")]
        public T ResponsePayload { get; set; }
    }
}
