// The server's own wire classes for the PSS calls, shaped after what the GarvaRel client sends and deserializes.
// Property names are written as declared (PascalCase); request bodies are read case-insensitively.
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GarvaRel.Stubs.Server
{
    // Every PSS answer: HTTP 200, the status by its name in the client's Error enum, and the result.
    public class Envelope
    {
        public string StatusCode { get; set; }
        public string StatusCodeString { get; set; }
        public string StatusMessage { get; set; }

        // Left out on errors, so that a client expecting a bool or a number keeps its default.
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object Result { get; set; }
    }

    public class EmailRegistrationBody
    {
        public string Email { get; set; }
        public string Udid { get; set; }
    }

    public class RegistrationKeyResult
    {
        public string EmailRegistrationKey { get; set; }
    }

    public class CheckOnEmailResult
    {
        public string SignedAccessDbKey { get; set; }
        public string SignedAccessKey { get; set; }
        public string TimeStamp { get; set; }
    }

    public class DiscoverViaMappedDomainBody
    {
        public string AccessKey { get; set; }
        public string EmailAddressBase64 { get; set; }
    }

    public class DiscoverViaOrgCodeBody
    {
        public string AccessKey { get; set; }
        public string OrgCodeBase64 { get; set; }
    }

    public class RegionalPssInfoResult
    {
        public string OrgCode { get; set; }
        public string PSSUrl { get; set; }
    }

    public class VerifyDeviceBody
    {
        public string DeviceType { get; set; }
        public string KeyName { get; set; }
        public string AccessKey { get; set; }
        public string Timestamp { get; set; }
        public string EmailAddressBase64 { get; set; }
        public string OrgCodeBase64 { get; set; }
    }

    public class VerifyDeviceResult
    {
        public string AuthToken { get; set; }
        public string UserId { get; set; }
        public bool IsOperator { get; set; }
        public long OperatorId { get; set; }
        public string OperatorUsername { get; set; }
        public string Pin { get; set; }
    }

    public class MobileConfigurationResult
    {
        // null: the client's checkpoint is current, nothing changed.
        public InnerMobileConfiguration MobileConfiguration { get; set; }
    }

    public class InnerMobileConfiguration
    {
        public long Checkpoint { get; set; }
        public RemoteSettings Settings { get; set; }
    }

    // Also the form of an organization's "Settings" in data.json; the server fills in IwsBaseUrl,
    // VpsResource.VpsName and LogoMediaId, and OtherSettings' OrgnizationToken, IwsAccessToken, IwsRefreshToken.
    public class RemoteSettings
    {
        public string DebugEmailAddress { get; set; }
        public int DefaultPhotoQuality { get; set; }
        public int DefaultVideoQuality { get; set; }
        public string IwsBaseUrl { get; set; }
        public string IwsVersion { get; set; }
        public string IwsId { get; set; }
        public int TrackerDefaultSecInterval { get; set; }
        public bool UserLocationPreference { get; set; }
        public bool ShowDeviceLocationDialog { get; set; }
        public VpsResource VpsResource { get; set; } = new VpsResource();
        public Dictionary<string, bool> MobileFeatureEnabled { get; set; } = new Dictionary<string, bool>();
        public Dictionary<string, bool> MobileFlags { get; set; } = new Dictionary<string, bool>();
        public Dictionary<string, string> OtherSettings { get; set; } = new Dictionary<string, string>();
    }

    public class VpsResource
    {
        public string VpsId { get; set; }
        public string VpsName { get; set; }
        public string LogoMediaId { get; set; }
        public string EmergencyContactNumber { get; set; }
    }

    // Also the form of an organization's "EventCategories" in data.json. Type: Panic, Checkin, Checkout or Report.
    public class EventCategory
    {
        public bool Default { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public string Image { get; set; }
        public string ImageType { get; set; }
        public string Message { get; set; }
        public string Provider { get; set; }
        public string ScenarioCommonName { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public int ScenarioId { get; set; }
        public int Severity { get; set; }
    }

    public class LogBody
    {
        public List<LogItem> Logs { get; set; }
    }

    public class LogItem
    {
        public string Type { get; set; }
        public string Data { get; set; }
    }
}
