// Stands in for the device's network state behind Plugin.Connectivity's CrossConnectivity.Current.
using Plugin.Connectivity.Abstractions;

namespace GarvaRel.Stubs.Platform
{
    public class StandInConnectivity : IConnectivity
    {
        // The device has a network connection (Wi-Fi or mobile data).
        public static bool Connected { get; set; } = true;

        /// <summary>
        /// Returns the static Connected flag, unlike Plugin.Connectivity, which reports the
        /// device's live network state.
        /// </summary>
        public bool IsConnected => Connected;
    }
}
