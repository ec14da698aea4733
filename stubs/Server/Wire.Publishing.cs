// The organization's publishing set-up in data.json ("Publishing"), and the server's wire classes for the IWS REST API's
// publishing and alert reporting calls, shaped after the client's ScenarioListItems, ScenarioContentAPIModel,
// DistributionListAPIModel, APIOrgDevices and Devices, SeverityAPIModel, AlertData and AlertReportSummary.
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    public class PublishingData
    {
        public List<AlertTemplateData> Templates { get; set; } = new List<AlertTemplateData>();
        public List<DistributionListData> DistributionLists { get; set; } = new List<DistributionListData>();
        public List<OrgDevice> Devices { get; set; } = new List<OrgDevice>();
        public List<NamedItem> Severities { get; set; } = new List<NamedItem>();
        public List<NamedItem> Types { get; set; } = new List<NamedItem>();
    }

    // An alert template (scenario): Id is its SDK id, CommonName its REST API id. TargetLists and Devices are common names
    // of the organization's distribution lists and devices the template targets.
    public class AlertTemplateData
    {
        public string Id { get; set; }
        public string CommonName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AvailableForMobile { get; set; } = true;
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public string Type { get; set; }
        public string Severity { get; set; }
        public List<string> ResponseOptions { get; set; } = new List<string>();
        public List<string> TargetLists { get; set; } = new List<string>();
        public List<string> Devices { get; set; } = new List<string>();
    }

    // Members: "*" for every user of the organization, or e-mail addresses.
    public class DistributionListData
    {
        public string Id { get; set; }
        public string CommonName { get; set; }
        public string Name { get; set; }
        public string Type { get; set; } = "Static";
        public List<string> Members { get; set; } = new List<string>();
    }

    // Type: "personal" or "mass". IsApp: the GarvaRel app; an alert reaches the users' phones only when it targets it.
    public class OrgDevice
    {
        public string Name { get; set; }
        public string CommonName { get; set; }
        public string Status { get; set; } = "Enabled";
        public string Type { get; set; } = "personal";
        public bool IsApp { get; set; }
        public OrgDeviceGroup DeviceGroup { get; set; }
    }

    public class OrgDeviceGroup
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
    }

    public class NamedItem
    {
        public string CommonName { get; set; }
        public string Name { get; set; }
    }

    public class TemplateList
    {
        public List<TemplateContent> Data { get; set; } = new List<TemplateContent>();
    }

    // A template as GET alerttemplates answers it, and the body of POST alerts (TemplateCommonName and what the operator set).
    public class TemplateContent
    {
        public string Name { get; set; }
        public string CommonName { get; set; }
        public string TemplateCommonName { get; set; }
        public string Description { get; set; }
        public TargetUsersContent TargetUsers { get; set; }
        public AlertContent Content { get; set; }
        public MassDevicesContent TargetMassDevices { get; set; }
    }

    public class TargetUsersContent
    {
        public bool TargetAllUsers { get; set; }
        public bool TargetLocation { get; set; }
        public PersonalDevicesContent PersonalDevices { get; set; }
        public List<TargetGroupContent> TargetGroups { get; set; }
        public List<TargetGroupContent> BlockGroups { get; set; }
    }

    public class PersonalDevicesContent
    {
        public List<PersonalDeviceContent> Devices { get; set; }
    }

    public class PersonalDeviceContent
    {
        public string DeviceCommonName { get; set; }
        public List<DeviceOption> Options { get; set; }
    }

    public class DeviceOption
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class TargetGroupContent
    {
        public string CommonName { get; set; }
        public string Type { get; set; }
        public List<string> ValueCommonNames { get; set; }
    }

    public class AlertContent
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string InfoLink { get; set; }
        public List<ResponseOptionContent> ResponseOptions { get; set; }
        public string Type { get; set; }
        public string Severity { get; set; }
    }

    public class ResponseOptionContent
    {
        public string ResponseText { get; set; }
        public string CallBridgeNumber { get; set; }
        public string PassCode { get; set; }
    }

    public class MassDevicesContent
    {
        public List<MassDeviceContent> DeviceGroupOptions { get; set; }
    }

    public class MassDeviceContent
    {
        public string DeviceGroupCommonName { get; set; }
        public string DeviceCommonName { get; set; }
        public string Type { get; set; }
    }

    public class PublishedAlertResult
    {
        public string Id { get; set; }
        public string Auid { get; set; }
    }

    public class AlertSummaryResult
    {
        public List<RecipientSummary> Recipient { get; set; }
        public string Auid { get; set; }
        public string AlertStatus { get; set; }
    }

    public class RecipientSummary
    {
        public string RecipientType { get; set; }
        public int Targeted { get; set; }
        public int Sent { get; set; }
        public int NoResponse { get; set; }
        public int Responded { get; set; }
        public List<ResponseSummary> Responses { get; set; }
    }

    public class ResponseSummary
    {
        public string Id { get; set; }
        public string Response { get; set; }
        public int Count { get; set; }
    }
}
