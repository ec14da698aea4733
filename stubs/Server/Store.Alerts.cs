// The stand-in's alerts: what was published (an organization's "Alerts" in data.json, or published through the IWS API),
// one delivery task per recipient, fetched by the recipient's devices on their next poll, and the replies they sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GarvaRel.Stubs.Server
{
    // An alert as published. In data.json: Title, Body, ... and To; the server sets the ids and times.
    public class AlertMessage
    {
        public string AlertId { get; set; }
        public string AlertMessageId { get; set; }
        public string OrgCode { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Url { get; set; }
        public bool Emergency { get; set; }
        public string Publisher { get; set; }
        public string SystemName { get; set; }
        // Low, Informational, Unknown, Moderate, Severe, High
        public string Priority { get; set; }
        // CBRNE, Env, Fire, Geo, Health, Infra, Met, Rescue, Safety, Security, Transport, Other
        public string Category { get; set; }
        // null for an alert; LOCATION_TRACKING for a location tracking schedule (Body: the schedule, see Store.LocationTracking).
        public string AlertType { get; set; }
        // The alert's area: a GeoJSON FeatureCollection.
        public JsonNode GeoJson { get; set; }
        // A personnel accountability event's alert (see Store.Accountability).
        public PersonnelAccountabilityInfo PaEventInfo { get; set; }
        public AccountabilityOfficerInfo AccountabilityOfficerInfo { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        // Used when End is not given: End = Start + DurationMinutes.
        public int DurationMinutes { get; set; } = 60;
        public List<ResponseOptionData> ResponseOptions { get; set; } = new List<ResponseOptionData>();
        public List<AttachmentData> Attachments { get; set; } = new List<AttachmentData>();
        // data.json: the recipients, "*" for every user of the organization, or e-mail addresses.
        public List<string> To { get; set; } = new List<string>();

        // What the recipients sent back: responses and acknowledgements, in the order received.
        [JsonIgnore] public List<AlertReply> Replies { get; } = new List<AlertReply>();

        public bool IsAddressedTo(User user)
        {
            return string.Equals(user.OrgCode, OrgCode, StringComparison.OrdinalIgnoreCase)
                   && To.Any(to => to == "*" || string.Equals(to?.Trim(), user.Email, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class ResponseOptionData
    {
        public int OptionId { get; set; }
        public string ResponseText { get; set; }
        public string CallBridgeNumber { get; set; }
    }

    // A file attached to an alert: its content is Data, or Text; an image without either gets a drawn picture.
    // The server stores it and a thumbnail as media and sets MediaId and ThumbnailId.
    public class AttachmentData
    {
        public string Filename { get; set; }
        public string MimeType { get; set; }
        public string Text { get; set; }
        public byte[] Data { get; set; }
        public string MediaId { get; set; }
        public string ThumbnailId { get; set; }
    }

    // The delivery of an alert to one recipient. Status: BUSY until a device of the recipient fetched it, then RECV, ACK,
    // RESPONSE, ERR or ARCHIVED. Checkpoint: when it last changed, so that a poll returns only what changed since.
    public class DeliveryTask
    {
        public string DeliveryTaskId { get; set; }
        public AlertMessage Alert { get; set; }
        public User Recipient { get; set; }
        public string ExternalDeviceId { get; set; }
        public string Status { get; set; }
        public DateTimeOffset StatusUpdatedOn { get; set; }
        public int StatusResponseId { get; set; }
        public long Checkpoint { get; set; }
    }

    // A recipient's reply: Status RESPONSE with the option chosen, or ACK.
    public class AlertReply
    {
        public string DeliveryTaskId { get; set; }
        public string UserId { get; set; }
        public string Status { get; set; }
        public int OptionId { get; set; }
        public string ResponseText { get; set; }
        public ReplyLocation Location { get; set; }
        public DateTimeOffset Received { get; set; }
    }

    public partial class Store
    {
        public const string TaskPending = "BUSY";
        public const string TaskReceived = "RECV";
        public const string TaskAcknowledged = "ACK";
        public const string TaskResponded = "RESPONSE";
        public const string TaskFailed = "ERR";
        public const string TaskArchived = "ARCHIVED";

        private readonly List<AlertMessage> alerts = new List<AlertMessage>();
        private readonly List<DeliveryTask> deliveryTasks = new List<DeliveryTask>();
        private long lastAlertsCheckpoint;
        private long nextAlertId = 5001;

        public IReadOnlyList<AlertMessage> Alerts { get { lock (gate) return alerts.ToList(); } }

        public IReadOnlyList<DeliveryTask> DeliveryTasks { get { lock (gate) return deliveryTasks.ToList(); } }

        // Publishes the organizations' alerts of data.json as the server starts; each reaches its recipients as they poll.
        private void PublishDataFileAlerts()
        {
            foreach (var org in organizations)
            {
                foreach (var alert in org.Alerts)
                {
                    alert.OrgCode = org.Code;
                    AddAlert(alert);
                }
            }
        }

        // Stores a published alert of the organization OrgCode: gives it its ids and times (and the organization's name as
        // SystemName if none) and stores its attachments as media. Its recipients are its To list (see DeliverAlert for others).
        public AlertMessage AddAlert(AlertMessage alert)
        {
            lock (gate)
            {
                alert.AlertId = (nextAlertId++).ToString();
                alert.AlertMessageId = alert.AlertId + "-1";
                alert.SystemName = alert.SystemName ?? FindOrganizationByCode(alert.OrgCode)?.Name;
                if (alert.Start == default)
                {
                    alert.Start = DateTimeOffset.UtcNow;
                }
                if (alert.End == default)
                {
                    alert.End = alert.Start.AddMinutes(alert.DurationMinutes);
                }
                var number = 0;
                foreach (var attachment in alert.Attachments)
                {
                    number++;
                    var data = attachment.Data ?? (attachment.Text != null ? Encoding.UTF8.GetBytes(attachment.Text)
                                                   : attachment.MimeType?.StartsWith("image/") == true ? LogoPng.Create(attachment.Filename) : new byte[0]);
                    attachment.MediaId = $"alert-{alert.AlertId}-{number}";
                    attachment.ThumbnailId = attachment.MediaId + "-thumbnail";
                    media[attachment.MediaId] = new MediaFile
                    {
                        Id = attachment.MediaId,
                        ContentType = attachment.MimeType,
                        FileName = attachment.Filename,
                        Data = data
                    };
                    media[attachment.ThumbnailId] = new MediaFile
                    {
                        Id = attachment.ThumbnailId,
                        ContentType = "image/png",
                        FileName = "thumbnail-" + attachment.Filename + ".png",
                        Data = LogoPng.Create(attachment.Filename)
                    };
                }
                alerts.Add(alert);
                return alert;
            }
        }

        // A delivery task of the alert for each recipient that has none yet; the recipients' devices fetch it on their next poll.
        public List<DeliveryTask> DeliverAlert(AlertMessage alert, IEnumerable<User> recipients)
        {
            lock (gate)
            {
                var added = new List<DeliveryTask>();
                foreach (var user in recipients)
                {
                    if (deliveryTasks.Any(t => t.Alert == alert && t.Recipient == user))
                    {
                        continue;
                    }
                    var task = new DeliveryTask
                    {
                        DeliveryTaskId = NewKey(12),
                        Alert = alert,
                        Recipient = user,
                        Status = TaskPending,
                        StatusUpdatedOn = DateTimeOffset.UtcNow,
                        Checkpoint = NextAlertsCheckpoint()
                    };
                    deliveryTasks.Add(task);
                    added.Add(task);
                }
                return added;
            }
        }

        // Ends the alert for its recipients: their devices remove it on their next poll.
        public void ArchiveAlert(AlertMessage alert)
        {
            lock (gate)
            {
                foreach (var task in deliveryTasks.Where(t => t.Alert == alert))
                {
                    SetStatus(task, TaskArchived);
                }
            }
        }

        // A poll of the user's device: the live alerts addressed to the user by the data file become delivery tasks, what
        // is pending is now delivered (RECV), and the tasks that changed after the checkpoint the device knows are returned.
        public List<DeliveryTask> FetchDeliveryTasks(Device device, long knownCheckpoint, out long checkpoint)
        {
            lock (gate)
            {
                var user = device.User;
                var now = DateTimeOffset.UtcNow;
                foreach (var alert in alerts.Where(a => a.End > now && a.IsAddressedTo(user)).ToList())
                {
                    DeliverAlert(alert, new[] { user });
                }
                var tasks = deliveryTasks.Where(t => t.Recipient == user).ToList();
                foreach (var task in tasks.Where(t => t.Status == TaskPending))
                {
                    task.ExternalDeviceId = device.Udid;
                    SetStatus(task, TaskReceived);
                }
                checkpoint = lastAlertsCheckpoint;
                return tasks.Where(t => t.Checkpoint > knownCheckpoint).ToList();
            }
        }

        public DeliveryTask FindDeliveryTask(string deliveryTaskId)
        {
            lock (gate) return deliveryTasks.FirstOrDefault(t => t.DeliveryTaskId == deliveryTaskId);
        }

        // The recipient chose a response option; the reply is kept with the alert for its summary.
        public AlertReply Respond(DeliveryTask task, ResponseOptionData option, ReplyLocation location)
        {
            lock (gate)
            {
                var reply = new AlertReply
                {
                    DeliveryTaskId = task.DeliveryTaskId,
                    UserId = task.Recipient.UserId,
                    Status = TaskResponded,
                    OptionId = option.OptionId,
                    ResponseText = option.ResponseText,
                    Location = location,
                    Received = DateTimeOffset.UtcNow
                };
                task.Alert.Replies.Add(reply);
                task.StatusResponseId = option.OptionId;
                SetStatus(task, TaskResponded);
                return reply;
            }
        }

        // A delivery event of the recipient's device: received (3) or acknowledged (4).
        public void Track(DeliveryTask task, int deliveryEvent, ReplyLocation location)
        {
            lock (gate)
            {
                if (deliveryEvent == 4)
                {
                    task.Alert.Replies.Add(new AlertReply
                    {
                        DeliveryTaskId = task.DeliveryTaskId,
                        UserId = task.Recipient.UserId,
                        Status = TaskAcknowledged,
                        Location = location,
                        Received = DateTimeOffset.UtcNow
                    });
                    SetStatus(task, TaskAcknowledged);
                }
                else if (task.Status == TaskPending)
                {
                    SetStatus(task, TaskReceived);
                }
            }
        }

        // The device's report on delivering the task: a success counts as received, a failure fails the task.
        public void UpdateDeliveryStatus(DeliveryTask task, bool success)
        {
            lock (gate)
            {
                if (!success)
                {
                    SetStatus(task, TaskFailed);
                }
                else if (task.Status == TaskPending)
                {
                    SetStatus(task, TaskReceived);
                }
            }
        }

        private void SetStatus(DeliveryTask task, string status)
        {
            task.Status = status;
            task.StatusUpdatedOn = DateTimeOffset.UtcNow;
            task.Checkpoint = NextAlertsCheckpoint();
        }

        // Increasing, and from the clock, so that a device's checkpoint stays valid across restarts of the stand-in.
        private long NextAlertsCheckpoint()
        {
            lastAlertsCheckpoint = Math.Max(lastAlertsCheckpoint + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            return lastAlertsCheckpoint;
        }
    }
}
