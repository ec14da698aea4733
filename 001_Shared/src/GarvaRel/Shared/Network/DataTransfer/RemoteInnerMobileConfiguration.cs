/*
 * Settings together with a Checkpoint number, nested inside RemoteMobileConfiguration.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteInnerMobileConfiguration
    {
        public long Checkpoint { get; set; }
        public RemoteSettings Settings { get; set; }
    }
}
