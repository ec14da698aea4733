/*
 * Result of verifying a device address: an auth token, user id, operator flag, operator id,
 * operator username and pin.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class VerifyDeviceAddressResult
    {
        public string AuthToken { get; set; }
        public string UserId { get; set; }
        public bool IsOperator { get; set; }
        public long OperatorId { get; set; }
        public string OperatorUsername { get; set; }
        public string Pin { get; set; }
    }
}
