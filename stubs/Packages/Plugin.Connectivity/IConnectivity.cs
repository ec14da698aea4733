// Stand-in for the NuGet package Xam.Plugin.Connectivity (not served by the registry): only the members GarvaRel calls.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
