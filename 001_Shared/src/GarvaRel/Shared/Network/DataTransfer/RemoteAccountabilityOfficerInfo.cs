/*
 * Accountability officer details attached to an alert, holding only OrgCode.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteAccountabilityOfficerInfo
    {
        public string OrgCode { get; set; }
    }
}
