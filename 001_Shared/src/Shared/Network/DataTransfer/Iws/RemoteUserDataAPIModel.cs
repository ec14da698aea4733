using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// This class is used for setting  data used for select user dialog.
    /// </summary>
    public class RemoteUserDataAPIModel
    {
        public List<RemoteDistributionListTargetAPIModel> DistributionLists { get; set; }
        public List<RemoteHierarchyLocationAPIModel> HierarchyLocations { get; set; }

    }

    /// <summary>
    /// This class is used for setting targets of alert rule
    /// </summary>
    public class RemoteDistributionListTargetAPIModel
    {
        /// <summary>
        /// The JSON names are fixed here, so renaming a property keeps the wire key.
        /// </summary>
        [JsonProperty("CommonName")]
        public string CommonName { get; set; }
        [JsonProperty("Type")]
        public string Type { get; set; }
        /// <summary>
        /// Null when the key is missing from the JSON.
        /// </summary>
        [JsonProperty("ValueCommonNames")]
        public List<string> ValueCommonNames { get; set; }
    }
    /// <summary>
    /// This class is used for setting blocked users for rule
    /// </summary>
    public class RemoteDistributionListBlockedAPIModel
    {
        [JsonProperty("CommonName")]
        public string CommonName { get; set; }
        [JsonProperty("Type")]
        public string Type { get; set; }
        [JsonProperty("ValueCommonNames")]
        public List<string> ValueCommonNames { get; set; }
    }
    /// <summary>
    /// This class is used for setting location groups to target
    /// </summary>
    public class RemoteHierarchyTargetAPIModel
    {
        public string Path { get; set; }
        /// <summary>
        /// Held as text, not as a boolean.
        /// </summary>
        public string IsBlocked { get; set; }
    }
    /// <summary>
    ///  This class is used for setting Common name and target paths 
    /// </summary>
    public class RemoteHierarchyLocationAPIModel
    {
        public string CommonName { get; set; }
        public List<RemoteHierarchyTargetAPIModel> TargetedPaths { get; set; }

    }

}
