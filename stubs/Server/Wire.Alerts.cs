// The server's wire classes for the PSS alert calls, shaped after the client's GetAlertsResult, RemoteTaskDeliveryInfo,
// RemoteAlert, RemoteResponseOption, RemoteAlertAttachment and the bodies of AlertsService.
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    public class GetAlertsResult
    {
        public long Checkpoint { get; set; }
        public List<TaskDeliveryInfo> DeliveryTasks { get; set; } = new List<TaskDeliveryInfo>();
    }

    public class TaskDeliveryInfo
    {
        public bool IsFull { get; set; }
        public string DeliveryTaskId { get; set; }
        public string ExternalDeviceId { get; set; }
        public AlertMessageInfo AlertMessageInfo { get; set; }
        public RecipientInfo Recipient { get; set; }
        public string Status { get; set; }
        public long StatusUpdatedOn { get; set; }
        public int StatusResponseId { get; set; }
    }

    public class RecipientInfo
    {
        public string RecipientId { get; set; }
        public string DisplayName { get; set; }
    }

    public class AlertMessageInfo
    {
        public string AlertId { get; set; }
        public string AlertMessageId { get; set; }
        public string AlertType { get; set; }
        public string MessageTitle { get; set; }
        public string MessageBody { get; set; }
        public string MessageUrl { get; set; }
        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public bool Emergency { get; set; }
        public string Publisher { get; set; }
        public string SystemName { get; set; }
        public string Priority { get; set; }
        public string Category { get; set; }
        public string GeoJson { get; set; }
        public PersonnelAccountabilityInfo PaEventInfo { get; set; }
        public AccountabilityOfficerInfo AccountabilityOfficerInfo { get; set; }
        public List<ResponseOptionInfo> ResponseOptions { get; set; }
        public List<AlertAttachmentInfo> AlertAttachments { get; set; }
    }

    public class ResponseOptionInfo
    {
        public int OptionId { get; set; }
        public string ResponseText { get; set; }
        public string CallBridgeNumber { get; set; }
    }

    public class AlertAttachmentInfo
    {
        public string MediaId { get; set; }
        public string MimeType { get; set; }
        public string Filename { get; set; }
        public string ThumbnailId { get; set; }
    }

    // The location a reply carries: unix seconds.
    public class ReplyLocation
    {
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public long TimeStamp { get; set; }
    }

    public class RespondToAlertBody
    {
        public int OptionId { get; set; }
        public string DeliveryTaskId { get; set; }
        public string AlertMessageId { get; set; }
        public string ExternalDeviceId { get; set; }
        public string RecipientId { get; set; }
        public ReplyLocation Location { get; set; }
        public string Description { get; set; }
    }

    // DeliveryEvent: "3" received, "4" acknowledged.
    public class TrackAlertBody
    {
        public string DeliveryEvent { get; set; }
        public string DeliveryTaskId { get; set; }
        public string RecipientId { get; set; }
        public ReplyLocation Location { get; set; }
    }

    // TaskResult.Type: 0 success, 1 failure.
    public class DeliveryStatusBody
    {
        public string DeliveryTaskId { get; set; }
        public DeliveryTaskResult TaskResult { get; set; }
    }

    public class DeliveryTaskResult
    {
        public int Type { get; set; }
    }
}
