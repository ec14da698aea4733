/*
 * A single check that reports whether the device is jailbroken.
 */
namespace GarvaRel.Shared.JailbreakDetection
{
    public interface IJailbreakDetection
    {
        bool IsDeviceJailbroken();
    }
}
