/*
 * Reports what happens to an alert back to the server: the response option the user picked, the
 * "received" and "acknowledged" delivery events, and a final delivery status. Each public method
 * builds a request body from the Alert, posts it through the shared AuthorizedPssServer and throws
 * RemoteReturnedNotOkException when the reply is not OK, so callers see failure as an exception
 * rather than a return value. Received and acknowledged go through TrackAsync and differ only in
 * the event code they send. Location is optional: a null LocationPod sends no location object,
 * otherwise its timestamp is sent as UTC Unix time.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using System.Threading;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Network.DataTransfer;

namespace GarvaRel.Shared.Network
{
    public class AlertsService
    {
        /// <summary>
        /// UpdateDeliveryStatusAsync sends these members cast to int, so Success goes out as 0 and
        /// Failure as 1; reordering or inserting members changes what the server receives.
        /// </summary>
        public enum DeliveryStatus
        {
            Success,
            Failure,
        }

        /// <summary>
        /// TrackAsync sends these codes as decimal strings in DeliveryEvent, e.g. 4 becomes "4".
        /// </summary>
        private static readonly int ReceiveDeliveryEventCode = 3;
        private static readonly int AckDeliveryEventCode = 4;

        private readonly AuthorizedPssServer server;

        public AlertsService(AuthorizedPssServer server)
        {
            this.server = server;
        }

        //// Public methods

        public async Task RespondAsync(Alert alert, ResponseOption responseOption, LocationPod location,
            CancellationToken token = default(CancellationToken))
        {
            // Description is always sent empty. alert.Recipient must be non-null, because its Id
            // is read unconditionally.
            var body = new RespondToAlertBody
            {
                OptionId = responseOption.RemoteId,
                DeliveryTaskId = alert.RemoteId,
                AlertMessageId = alert.MessageId,
                ExternalDeviceId = alert.ExternalDeviceId,
                Location = location == null ? null : new RemoteLocation
                {
                    Altitude = location.Altitude,
                    Longitude = location.Longitude,
                    Latitude = location.Latitude,
                    TimeStamp = location.TimeStamp.ToUniversalTime().ToUnixTime(),
                },
                RecipientId = alert.Recipient.Id,
                Description = "",
            };
            Logger.Info($"Sending Alert Response . Option {body.OptionId} , Delievery TaskId - {body.DeliveryTaskId}");
            var response = await server.PostAsync<bool>("api/alerts/response", null, body, token);
            if (!response.IsOkResponse())
            {
                Logger.Warn($"Alert Response Failed to send. status {response.StatusCodeString}");
                // The failing reply's status string is logged before throwing, so the log shows
                // why the response was rejected.
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
            Logger.Info($"Success in sending response {responseOption}");
        }

        public async Task NotifyAcknowledgedAsync(Alert alert, LocationPod location, CancellationToken token = default(CancellationToken))
        {
            await TrackAsync(alert, location, AckDeliveryEventCode, token);
        }

        public async Task NotifyReceivedAsync(Alert alert, LocationPod location, CancellationToken token = default(CancellationToken))
        {
            await TrackAsync(alert, location, ReceiveDeliveryEventCode, token);
        }

        /// <summary>
        /// Shared by both tracking notifications; the int code is the only thing that differs
        /// between them.
        /// </summary>
        private async Task TrackAsync(Alert alert, LocationPod location, int status, CancellationToken token = default(CancellationToken))
        {
            var body = new TrackAlertBody
            {
                DeliveryEvent = status.ToString(),
                DeliveryTaskId = alert.RemoteId,
                Location = location == null ? null : new RemoteLocation
                {
                    Altitude = location.Altitude,
                    Longitude = location.Longitude,
                    Latitude = location.Latitude,
                    TimeStamp = location.TimeStamp.ToUniversalTime().ToUnixTime(),
                },
                RecipientId = alert.Recipient.Id,
            };
            var response = await server.PostAsync<bool>("api/alerts/tracking", null, body, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
        }

        /// <summary>
        /// The enum's integer value goes into TaskResult.Type; no location is sent with a status
        /// update.
        /// </summary>
        public async Task UpdateDeliveryStatusAsync(Alert alert, DeliveryStatus status, CancellationToken token = default(CancellationToken))
        {
            var body = new DeliveryStatusBody
            {
                DeliveryTaskId = alert.RemoteId,
                TaskResult = new TaskResult()
                {
                    Type = (int)status
                }
            };
            var response = await server.PostAsync<bool>("api/alerts/deliverystatus", null, body, token);
            if (!response.IsOkResponse())
            {
                throw RemoteReturnedNotOkException.FromResponse(response);
            }
        }
    }
}
