/*
 * Result type with no members; it holds no data from the reply.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RegisterDeviceAddressResult
    {
    }
}
