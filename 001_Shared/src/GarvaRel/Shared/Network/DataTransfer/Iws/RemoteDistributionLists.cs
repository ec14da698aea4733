/*
 * Container of distribution lists read from repeated list elements with no wrapper; the list
 * starts empty rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class RemoteDistributionLists
    {
        [XmlElement("list")]
        public List<RemoteDistributionList> Lists { get; set; } = new List<RemoteDistributionList>();
    }
}
