// Stands in for the app projects' IJailbreakDetection: whether the OS has been jailbroken or rooted.
using GarvaRel.Shared.JailbreakDetection;

namespace GarvaRel.Stubs.Platform
{
    public class StandInJailbreakDetection : IJailbreakDetection
    {
        public static bool IsJailbroken { get; set; }

        public bool IsDeviceJailbroken() => IsJailbroken;
    }
}
