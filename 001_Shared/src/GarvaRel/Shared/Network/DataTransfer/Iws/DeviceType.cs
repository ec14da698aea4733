/*
 * Unknown is set to 0, so it is the default; Personal and Mass follow as 1 and 2.
 */
namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    public enum DeviceType
    {
        Unknown = 0,
        Personal,
        Mass
    }
}
