/*
 * Request payload for the distribution list hierarchy; it sets only the action, and subAction is
 * empty.
 */
namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public class HierarchyRequestPayload : RequestPayload
    {
        public HierarchyRequestPayload() : base("GET-DISTRIBUTION-LIST-HIERARCHY", "")
        {
        }
    }
}
