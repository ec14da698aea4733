// The PSS alert calls (authKey): the alerts poll, responses, delivery tracking (acknowledge, received) and delivery status.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GarvaRel.Stubs.Server
{
    public static partial class StandInServer
    {
        private static void MapAlerts(RouteGroupBuilder alerts)
        {
            alerts.MapGet("witharchived/{recipientId}/{deviceFilter}/{checkpoint}", (HttpContext context, string recipientId, string checkpoint, Store store) =>
            {
                var device = CurrentDevice(context);
                if (!long.TryParse(recipientId, out _))
                {
                    return Fail("PssDlvNonIntRecpientId", "The recipient id is not a number.");
                }
                if (recipientId != device.User.UserId)
                {
                    return Fail("PssMisMatchRecipientId", "The recipient id is not the id of this device's user.");
                }
                if (!long.TryParse(checkpoint, out var known))
                {
                    return Fail("PSSEmptyAlertsJobParam", "The checkpoint is not a number.");
                }
                var tasks = store.FetchDeliveryTasks(device, known, out var current);
                return Ok(new GetAlertsResult { Checkpoint = current, DeliveryTasks = tasks.Select(ToTaskDeliveryInfo).ToList() });
            });

            alerts.MapPost("response", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<RespondToAlertBody>(context);
                if (body == null || string.IsNullOrEmpty(body.DeliveryTaskId))
                {
                    return Fail("PssDlvflowNullParams", "No delivery task id.");
                }
                var task = FindOwnTask(context, store, body.DeliveryTaskId, body.RecipientId, out var error);
                if (task == null)
                {
                    return error;
                }
                var option = task.Alert.ResponseOptions.FirstOrDefault(o => o.OptionId == body.OptionId);
                if (option == null)
                {
                    return Fail("PssInvalidRespOption", "The alert has no response option " + body.OptionId + ".");
                }
                store.Respond(task, option, body.Location);
                Console.WriteLine($"[alert] {task.Recipient.Email} responded \"{option.ResponseText}\" to \"{task.Alert.Title}\"");
                return Ok(true);
            });

            alerts.MapPost("tracking", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<TrackAlertBody>(context);
                if (body == null || string.IsNullOrEmpty(body.DeliveryTaskId))
                {
                    return Fail("PssDlvflowNullParams", "No delivery task id.");
                }
                var task = FindOwnTask(context, store, body.DeliveryTaskId, body.RecipientId, out var error);
                if (task == null)
                {
                    return error;
                }
                if (body.DeliveryEvent != "3" && body.DeliveryEvent != "4")
                {
                    return Fail("PssFailureDlvTrack", "Unknown delivery event " + body.DeliveryEvent + ".");
                }
                store.Track(task, int.Parse(body.DeliveryEvent), body.Location);
                return Ok(true);
            });

            alerts.MapPost("deliverystatus", async (HttpContext context, Store store) =>
            {
                var body = await ReadBody<DeliveryStatusBody>(context);
                if (body?.TaskResult == null || string.IsNullOrEmpty(body.DeliveryTaskId))
                {
                    return Fail("PssDlvflowNullParams", "No delivery task id or task result.");
                }
                var task = FindOwnTask(context, store, body.DeliveryTaskId, CurrentDevice(context).User.UserId, out var error);
                if (task == null)
                {
                    return error;
                }
                if (body.TaskResult.Type != 0 && body.TaskResult.Type != 1)
                {
                    return Fail("PssDlvStatusFailure", "Unknown task result " + body.TaskResult.Type + ".");
                }
                store.UpdateDeliveryStatus(task, body.TaskResult.Type == 0);
                return Ok(true);
            });
        }

        // The delivery task, if it is one of the current device's user, who is the recipient the client named, and not archived.
        private static DeliveryTask FindOwnTask(HttpContext context, Store store, string deliveryTaskId, string recipientId, out IResult error)
        {
            var user = CurrentDevice(context).User;
            var task = store.FindDeliveryTask(deliveryTaskId);
            error = null;
            if (task == null)
            {
                error = Fail("PssInvalidDlvTaskid", "No delivery task with this id.");
            }
            else if (task.Recipient != user || recipientId != user.UserId)
            {
                error = Fail("PssMisMatchRecipientId", "The delivery task is not for this recipient.");
                task = null;
            }
            else if (task.Status == Store.TaskArchived)
            {
                error = Fail("PssInvalidDlvTaskid", "The alert of this delivery task was archived.");
                task = null;
            }
            return task;
        }

        private static TaskDeliveryInfo ToTaskDeliveryInfo(DeliveryTask task)
        {
            var alert = task.Alert;
            return new TaskDeliveryInfo
            {
                IsFull = true,
                DeliveryTaskId = task.DeliveryTaskId,
                ExternalDeviceId = task.ExternalDeviceId,
                Recipient = new RecipientInfo { RecipientId = task.Recipient.UserId, DisplayName = task.Recipient.DisplayName },
                Status = task.Status,
                StatusUpdatedOn = task.StatusUpdatedOn.ToUnixTimeSeconds(),
                StatusResponseId = task.StatusResponseId,
                AlertMessageInfo = new AlertMessageInfo
                {
                    AlertId = alert.AlertId,
                    AlertMessageId = alert.AlertMessageId,
                    MessageTitle = alert.Title,
                    MessageBody = alert.Body,
                    MessageUrl = alert.Url,
                    StartDate = alert.Start.ToUnixTimeSeconds(),
                    EndDate = alert.End.ToUnixTimeSeconds(),
                    Emergency = alert.Emergency,
                    Publisher = alert.Publisher,
                    SystemName = alert.SystemName,
                    Priority = alert.Priority,
                    Category = alert.Category,
                    AlertType = alert.AlertType,
                    GeoJson = alert.GeoJson?.ToJsonString(),
                    PaEventInfo = alert.PaEventInfo,
                    AccountabilityOfficerInfo = alert.AccountabilityOfficerInfo,
                    ResponseOptions = alert.ResponseOptions.Select(o => new ResponseOptionInfo
                    {
                        OptionId = o.OptionId,
                        ResponseText = o.ResponseText,
                        CallBridgeNumber = o.CallBridgeNumber
                    }).ToList(),
                    AlertAttachments = alert.Attachments.Select(a => new AlertAttachmentInfo
                    {
                        MediaId = a.MediaId,
                        MimeType = a.MimeType,
                        Filename = a.Filename,
                        ThumbnailId = a.ThumbnailId
                    }).ToList()
                }
            };
        }
    }
}
