/*
 * JSON shapes for severity and type choices: a container with two lists, and item classes whose
 * CommonName and Name JSON fields map onto differently named properties.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.Network.DataTransfer.Iws
{
    public class PublishingAPISeverityType
    {
        public List<SeverityAPIModel> SeverityList { get; set; }
        public List<SeverityAPIModel> TypeList { get; set; }
    }
    public class SeverityAPIModel
    {
        /// <summary>
        /// Newtonsoft reads and writes this property as CommonName, so renaming the property leaves
        /// the JSON unchanged.
        /// </summary>
        [JsonProperty("CommonName")]
        public string SeverityCommonName { get; set; }
        [JsonProperty("Name")]
        public string SeverityDisplayName { get; set; }

    }
    public class TypeAPIModel
    {

        [JsonProperty("CommonName")]
        public string TypeCommonName { get; set; }
        [JsonProperty("Name")]
        public string TypeDisplayName { get; set; }

    }
}
