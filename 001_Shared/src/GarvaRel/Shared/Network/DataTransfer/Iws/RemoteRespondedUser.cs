/*
 * A user who responded, described by repeated property elements that are each a named value; the
 * list starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteRespondedUser
    {
        [XmlElement("property")]
        public List<RemoteUserProperty> Properties { get; set; } = new List<RemoteUserProperty>();
    }
}
