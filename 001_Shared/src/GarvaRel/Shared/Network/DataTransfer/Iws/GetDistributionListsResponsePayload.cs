/*
 * Reply payload that reads the distributionLists element into one RemoteDistributionLists
 * container.
 */
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class GetDistributionListsResponsePayload
    {
        [XmlElement("distributionLists")]
        public RemoteDistributionLists DistributionLists { get; set; }
    }
}
