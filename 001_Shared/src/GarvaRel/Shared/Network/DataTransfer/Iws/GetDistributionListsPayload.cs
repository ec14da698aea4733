/*
 * Request payload for distribution lists, sent with action GET-DISTRIBUTION-LISTS and an empty
 * subAction.
 */
namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class GetDistributionListsPayload : RequestPayload
    {
        public GetDistributionListsPayload() : base("GET-DISTRIBUTION-LISTS", "")
        {
        }
    }
}
