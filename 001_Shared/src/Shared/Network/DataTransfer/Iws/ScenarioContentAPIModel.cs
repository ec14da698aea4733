using Newtonsoft.Json;
using System.Collections.Generic;

namespace Shared.Network.DataTransfer.Iws
{
    /// <summary>
    /// This class is used by IWS to send the data from alert rule
    /// </summary>
    public class ScenarioContentAPIModel
    {
        /// <summary>
        /// Ignore drops a null Name when serialising. CommonName and TemplateCommonName are written
        /// as null when unset.
        /// </summary>
        [JsonProperty("Name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }
        [JsonProperty("CommonName")]
        public string CommonName { get; set; }

        [JsonProperty("TemplateCommonName")] 
        public string TemplateCommonName { get; set; }
        [JsonProperty("Description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("TargetUsers", NullValueHandling = NullValueHandling.Ignore)]
        public RemoteTargetUsersAPIModel TargetUsers { get; set; }

        /// <summary>
        /// The JSON key "Content" maps to AlertTemplateDetails.
        /// </summary>
        [JsonProperty("Content", NullValueHandling = NullValueHandling.Ignore)]
        public RemoteAlertTemplateContentAPIModel AlertTemplateDetails { get; set; }

        [JsonProperty("TargetMassDevices", NullValueHandling = NullValueHandling.Ignore)]
        public RemoteTargetMassDevicesAPIModel TargetMassDevices { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to send content and delivery setting of alert rule from selected template, which user wants to send.
    /// </summary>
    public class RemoteAlertTemplateContentAPIModel 
    {
        /// <summary>
        /// The wire key "Title" maps to Header, and below, "InfoLink" maps to Url.
        /// </summary>
        [JsonProperty("Title")]
        public string Header { get; set; }

        [JsonProperty("Body")]
        public string Body { get; set; }

        [JsonProperty("InfoLink", NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }

        /// <summary>
        /// Reuses the target users model for delivery settings.
        /// </summary>
        [JsonProperty("DeliverySettings", NullValueHandling = NullValueHandling.Ignore)]
        public RemoteTargetUsersAPIModel DeliverySettings { get; set; }

        /// <summary>
        /// Has no null handling, so it is written as null when unset.
        /// </summary>
        [JsonProperty("ResponseOptions")]
        public ResponseOptionAPIModel[] ResponseOptions { get; set; }

        /// <summary>  
        /// Type Common Name 
        /// </summary>  
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Severity")]
        public string Severity { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to manage response options details.
    /// </summary>
    public class ResponseOptionAPIModel
    {
        [JsonProperty("ResponseText")]
        public string ResponseText { get; set; }

        [JsonProperty("CallBridgeNumber")]
        public string CallBridgeNumber { get; set; }

        [JsonProperty("PassCode")]
        public string PassCode { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to manage the users to whom target user.
    /// </summary>
    public class RemoteTargetUsersAPIModel
    {
        /// <summary>
        /// Public fields default to false. A bool is never null, so Ignore has no effect and both
        /// are always written.
        /// </summary>
        [JsonProperty("TargetAllUsers", NullValueHandling = NullValueHandling.Ignore)]
        public bool TargetAllUsers = false;

        [JsonProperty("TargetLocation", NullValueHandling = NullValueHandling.Ignore)]
        public bool TargetLocation = false;

        [JsonProperty("PersonalDevices")]
        public PersonalDevicesAPIModel PersonalDevices { get; set; }
        [JsonProperty("TargetGroups")]
        public RemoteDistributionListTargetAPIModel[] TargetGroups { get; set; }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize plus the property name by convention. Returning false
        /// omits the key instead of writing null, so rename this method together with the property.
        /// </summary>
        public bool ShouldSerializeTargetGroups()
        {
            return TargetGroups != null;
        }

        [JsonProperty("BlockGroups")]
        public RemoteDistributionListBlockedAPIModel[] BlockGroups { get; set; }

        /// <summary>
        /// Same convention as ShouldSerializeTargetGroups: a null list is left out of the JSON.
        /// </summary>
        public bool ShouldSerializeBlockGroups()
        {
            return BlockGroups != null;
        }
    }

    /// <summary>
    /// This class is used by IWS to manage mass device group users details.
    /// </summary>
    public class RemoteTargetMassDevicesAPIModel
    {
        /// <summary>
        /// The JSON key "DeviceGroupOptions" maps to MassDevicesGroup.
        /// </summary>
        [JsonProperty("DeviceGroupOptions")]
        public MassDeviceGroupOptionsAPIModel[] MassDevicesGroup { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to send devices details for personal devices.
    /// </summary>
    public class PersonalDevicesAPIModel
    {
        [JsonProperty("Devices")]
        public List<DeviceAPIModel> Devices { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to send device details.
    /// </summary>
    public class DeviceAPIModel
    {
        [JsonProperty("DeviceCommonName")]
        public string DeviceCommonName { get; set; }
        [JsonProperty("Options")]
        public List<OptionAPIModel> Options { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to send option details.
    /// </summary>
    public class OptionAPIModel
    {
        [JsonProperty("Key")]
        public string Key { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to manage device details for mass devices.
    /// </summary>
    public class MassDeviceGroupOptionsAPIModel
    {
        /// <summary>
        /// "DeviceGroupCommonName" maps to DeviceName. DeviceCommonName and Type use their own
        /// names as keys.
        /// </summary>
        [JsonProperty("DeviceGroupCommonName")]
        public string DeviceName { get; set; }
        public string DeviceCommonName { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// This class is used by IWS to manage priority.
    /// </summary>
    public class DeliveryPriorityAPIModel
    {
        /// <summary>
        /// The JSON key "Options" holds the priority as a single string.
        /// </summary>
        [JsonProperty("Options")]
        public string DeliveryPriority { get; set; }
    }
}
