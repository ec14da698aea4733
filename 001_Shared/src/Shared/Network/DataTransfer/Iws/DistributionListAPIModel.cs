using Newtonsoft.Json;

namespace Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// JsonProperty pins the wire names, so renaming a property does not change the JSON.
    /// </summary>
    public class DistributionListAPIModel
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("CommonName")]
        public string CommonName { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }
    }
}
