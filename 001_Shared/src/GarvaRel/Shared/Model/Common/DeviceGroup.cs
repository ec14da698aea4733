/*
 * Maps a device group's CommonName, Name and integer SortOrder from JSON keys spelled the same as
 * the properties.
 */
using Newtonsoft.Json;

namespace GarvaRel.Shared.Model.Common
{
    public class DeviceGroup
    {
        [JsonProperty("CommonName")]
        public string CommonName { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("SortOrder")]
        public int SortOrder { get; set; }
    }
}
