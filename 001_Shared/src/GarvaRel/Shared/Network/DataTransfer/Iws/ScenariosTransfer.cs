using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.DataTransfer.Iws
{
    //
    // Client -> Server DTO objects
    //

    /// <summary>
    /// Request for scenarios. If the filter is set, will be handled on server side. 
    /// </summary>
    public class ScenariosRequestPayload : RequestPayload
    {
        [XmlElement("scenarios")]
        public ScenariosFilter Scenarios { get; set; }
        /// <summary>
        /// A null filter leaves the scenarios element out, so the server applies no filter.
        /// </summary>
        public ScenariosRequestPayload(ScenariosFilter filter) : base("GET-SCENARIOS", "")
        {
            Scenarios = filter;
        }

        public ScenariosRequestPayload()
        {
        }
    }

	/// <summary>
	/// Request for scenarios filter. Will be empty in case no preferences set
	/// </summary>
	public class ScenariosFilter
	{
		/// <summary>
		/// The getter always returns "Y" and the setter discards input, so every request sends Y.
		/// The empty setter is needed because XmlSerializer only writes read/write properties.
		/// </summary>
		[XmlElement("readyForPublish")]
		public string ReadyForPublish
		{
			get
			{
				return "Y";
			}
			set
			{
			}
		}

		/// <summary>
		/// Fixed to "Y" the same way as ReadyForPublish.
		/// </summary>
		[XmlElement("availableInHomePage")]
		public string AvailableInHomePage
		{
			get
			{
				return "Y";
			}
			set
			{
			}
		}
	}


    /// <summary>
    /// Request for retrieving scenarios response by scenario id. 
    /// </summary>
    public class ScenarioRequestPayload : RequestPayload
    {
        [XmlElement("scenario")]
        public ScenarioSelector Scenario { get; set; }

        public ScenarioRequestPayload(string id) : base("GET-SCENARIO", "")
        {
            Scenario = new ScenarioSelector() {Id = id};
        }

        public ScenarioRequestPayload()
        {
        }
    }

    //
    // Server -> Client DTO objects
    //

    /// <summary>
    /// Response with list of avaliable scenarios.
    /// </summary>
    public class ScenariosResponsePayload 
    {
        /// <summary>
        /// Has no default, so a reply without a scenarios element leaves this null.
        /// </summary>
        [XmlArray("scenarios")]
        [XmlArrayItem("scenario")]
        public List<RemoteScenarioSummary> Scenarios { get; set; }
    }

    /// <summary>
    /// Response with scenario template by scenario id. 
    /// </summary>
    public class ScenarioResponsePayload
    {
        [XmlElement("scenarioResponse")]
        public RemoteScenario ScenarioResponse { get; set; }
    }
	/// <summary>
	/// Request for mobile scenarios filter. This filter can't change in sub systems
	/// </summary>
	public class MobileScenariosRequestPayload : RequestPayload
	{
		[XmlElement("scenarios")]
		public MobileScenariosFilter Scenarios { get; set; }
		/// <summary>
		/// Uses the same GET-SCENARIOS action as ScenariosRequestPayload; only the filter element
		/// names differ.
		/// </summary>
		public MobileScenariosRequestPayload(MobileScenariosFilter filter) : base("GET-SCENARIOS", "")
		{
			Scenarios = filter;
		}

		public MobileScenariosRequestPayload()
		{
		}
	}

	/// <summary>
	/// Mobile scenarios request filter. Ready for publish and available for mobile must always be 'Y'
	/// </summary>
	public class MobileScenariosFilter
	{
		/// <summary>
		/// Fixed to "Y" like ScenariosFilter, but it asks for availableForMobile instead of
		/// availableInHomePage.
		/// </summary>
		[XmlElement("readyForPublish")]
		public string ReadyForPublish
		{
			get
			{
				return "Y";
			}
			set
			{
			}
		}

		[XmlElement("availableForMobile")]
		public string AvailableForMobile
		{
			get
			{
				return "Y";
			}
			set
			{
			}
		}
	}

	/// <summary>
	/// Request for retrieving top devices data. 
	/// </summary>
	public class TargetDevicesRequestPayload : RequestPayload
	{
		public TargetDevicesRequestPayload() : base("GET-DEVICES", "")
		{
		}
	}

	/// <summary>
	/// Response with top devices data 
	/// </summary>
	public class TargetDevicesResponsePayload
	{
		/// <summary>
		/// Has no default, so this is null when the reply has no devices element.
		/// </summary>
		[XmlArray("devices")]
		[XmlArrayItem("device")]
		public List<TargetDevice> Devices { get; set; }
	}

	/// <summary>
	/// Target Devices response payload 
	/// </summary>
	public class TargetDevice
	{
		[XmlElement("deviceGroupName")]
		public string DeviceGroupName { get; set; }

		[XmlElement("deviceGroupCommonName")]
		public string DeviceGroupCommonName { get; set; }

		[XmlElement("deviceName")]
		public string DeviceName { get; set; }

		[XmlElement("deviceCommonName")]
		public string DeviceCommonName { get; set; }

		[XmlElement("type")]
		public string Type { get; set; }

		/// <summary>
		/// DeliveryPriority and Selected have no XML attribute, so XmlSerializer maps them to
		/// elements named after the properties. PublishRequestPayLoad sends only Selected devices,
		/// each with this priority.
		/// </summary>
		public string DeliveryPriority { get; set; }

		public bool Selected { get; set; }
	}

	/// <summary>
	/// JSON shape of a device. The JSON names Name and CommonName differ from the property names.
	/// </summary>
	public class APIOrgDevices
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "Name")]
		public string DeviceName { get; set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "CommonName")]
		public string DeviceCommonName { get; set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "Status")]
		public string Status { get; set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "DeviceGroup")]
		public APIDeviceGroup DeviceGroup { get; set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "Type")]
		public string Type { get; set; }

	}

	/// <summary>
	/// Device group nested in APIOrgDevices, read from the JSON Name and CommonName.
	/// </summary>
	public class APIDeviceGroup
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "Name")]
		public string DeviceGroupName { get; set; }

		[Newtonsoft.Json.JsonProperty(PropertyName = "CommonName")]
		public string DeviceGroupCommonName { get; set; }
	}
}
