// The server's wire classes for the IWS API's self-service and collaboration calls, shaped after the client's
// SelfServiceAttribute, SelfServiceDevice, OrgSubscription, APIScsUserId, APIKMSKeyId and IWSAPIErrorModel.
// Also the form of an organization's "SelfService" and "Collaboration" in data.json.
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    public class SelfServiceData
    {
        // The profile attributes a user may see and edit (FIRSTNAME, LASTNAME, ...).
        public List<SelfServiceAttribute> Attributes { get; set; } = new List<SelfServiceAttribute>();
        // The user's devices; the first of group EMAIL holds the address the user registered with.
        public List<SelfServiceDevice> Devices { get; set; } = new List<SelfServiceDevice>();
        // The organizations a user may subscribe to; none: the organization does not support subscriptions.
        public List<OrgSubscription> OrgSubscriptions { get; set; } = new List<OrgSubscription>();
    }

    public class SelfServiceAttribute
    {
        public string AttributeType { get; set; }
        public string CommonName { get; set; }
        public string Name { get; set; }
        public bool IsMandatory { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsSystem { get; set; }
        public bool IsStandard { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string DefaultValue { get; set; }
        public bool SaveHistory { get; set; }
        public string Values { get; set; }
    }

    public class SelfServiceDevice
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
        public bool Required { get; set; }
        public bool IsReadOnly { get; set; }
        public SelfServiceDeviceGroup DeviceGroup { get; set; }
    }

    // EMAIL, PHONE or TEXT-MESSAGING.
    public class SelfServiceDeviceGroup
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
    }

    // Dates as yyyy-MM-ddTHH:mm:ss; EndDate null: no end.
    public class OrgSubscription
    {
        public string OrgCode { get; set; }
        public string OrganizationName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class CollaborationData
    {
        public string DomainId { get; set; }
        public string EndedCollaborationShowDays { get; set; }
        public bool IsScsProduction { get; set; }
    }

    public class ScsUserIdResult
    {
        public string ScsUserId { get; set; }
        public bool HasCollaborationManagerRole { get; set; }
    }

    public class KmsKeyResult
    {
        public string ScsKmsKey { get; set; }
        public bool HasCollaborationManagerRole { get; set; }
    }

    // The IWS API's error body (HTTP 400 and others): {"Errors":[{"Code","Field","Message"}]}.
    public class IwsApiErrors
    {
        public List<IwsApiError> Errors { get; set; } = new List<IwsApiError>();
    }

    public class IwsApiError
    {
        public string Code { get; set; }
        public string Field { get; set; }
        public string Message { get; set; }
    }
}
