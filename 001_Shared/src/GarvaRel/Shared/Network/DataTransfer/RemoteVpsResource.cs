/*
 * VPS details from the settings: its id, name, logo media id and emergency contact number.
 */
namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteVpsResource
    {
        public string VpsId { get; set; }
        public string VpsName { get; set; }
        public string LogoMediaId { get; set; }
        public string EmergencyContactNumber { get; set; }
    }
}
