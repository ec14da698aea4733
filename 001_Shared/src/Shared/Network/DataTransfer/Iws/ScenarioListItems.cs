using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.Network.DataTransfer.Iws
{
    public class ScenarioListItems
    {
        /// <summary>
        /// The JSON payload carries the scenario list under the key "Data"; this attribute maps
        /// that key onto Scenarios.
        /// </summary>
        [JsonProperty("Data")]
        public List<ScenarioContentAPIModel> Scenarios { get; set; }
    }
}
