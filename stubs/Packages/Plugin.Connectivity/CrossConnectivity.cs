// Stand-in for the NuGet package Xam.Plugin.Connectivity (not served by the registry): only the members GarvaRel calls.
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    // Current answers from the machine's network interfaces; a run may replace it (e.g. to simulate being offline).
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; set; } = new NetworkInterfaceConnectivity();

        private class NetworkInterfaceConnectivity : IConnectivity
        {
            // Loopback counts: the servers this client talks to may run on the same machine.
            public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up
                    || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus != OperationalStatus.Down));
        }
    }
}
