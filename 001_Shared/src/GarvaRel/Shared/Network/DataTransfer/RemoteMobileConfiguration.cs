/*
 * Outer wrapper whose single member is the inner mobile configuration.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteMobileConfiguration
    {
        public RemoteInnerMobileConfiguration MobileConfiguration { get; set; }
    }
}
