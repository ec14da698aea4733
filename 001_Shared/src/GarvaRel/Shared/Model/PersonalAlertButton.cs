/*
 * SQLite row for one personal alert button: organization code, device name and identifier, signal
 * strength as text, battery strength as a number, and connection status.
 */
using SQLite;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.ViewModel;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model
{
	[Table("PersonalAlertButton")]
	public class PersonalAlertButton : Entity
	{
		public string OrgCode { get; set; }
		public string DeviceName { get; set; }
        public string DeviceIdentifier { get; set; }
        public string SignalStrength { get; set; }
        public int BatteryStrength { get; set; }
        public string ConnectionStatus { get; set; }
        public PersonalAlertButton() { }
    }
}
