/*
 * Maps one device's Status, Name and CommonName strings from JSON, plus its nested DeviceGroup
 * object under the DeviceGroup key.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Common
{
    public class Devices
    {
        [JsonProperty("Status")]
        public string Status { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("CommonName")]
        public string CommonName { get; set; }

        [JsonProperty("DeviceGroup")]
        public DeviceGroup deviceGroup { get; set; }
    }
}
