/*
 * Sends a user's acknowledgement or chosen response for one alert to the server, then records the
 * new state locally. Both paths go through SendResponseAsync, which fetches an optional location
 * and runs the send on a background task. It exposes that work as a cancellable task and keeps
 * alert.IsSendingResponse set meanwhile. Local status and reply time change only after the server
 * call returns, and the alert is then passed to the connection's event store.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.Model
{
    public class AlertUpdater
    {
        readonly Alert alert;
        readonly AlertsService alertsService;
        readonly Services.Events events;

        public AlertUpdater(OrganizationConnection connection, Alert alert)
        {
            this.alert = alert;
            alertsService = new AlertsService(connection.Server);
            events = connection.Events;
        }

        /// <summary>
        /// Skips the call for alerts already read.
        /// </summary>
        public async Task MarkAsReadAsync()
        {
            if (alert.IsRead) return;
            await events.MarkAlertAsReadAsync(alert);
        }

        /// <summary>
        /// Cancelling the token completes the returned task as canceled at once, but the background
        /// work keeps going. Later results are dropped by the Try calls, and an exception that can
        /// no longer be delivered is logged instead. IsSendingResponse is cleared on every exit
        /// path.
        /// </summary>
        Task SendResponseAsync(Func<LocationPod, Task> sendAction, SingleLocationRequest locationRequest, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<int>();
            token.Register(() => tcs.TrySetCanceled());
            alert.IsSendingResponse = true;

            Task.Run(async () =>
            {
                try
                {
                    var location = await GetLocationPodAsync(locationRequest);
                    await sendAction(location);
                    alert.IsSendingResponse = false;
                    tcs.TrySetResult(1);
                }
                catch (OperationCanceledException)
                {
                    alert.IsSendingResponse = false;
                    tcs.TrySetCanceled();
                }
                catch (Exception e)
                {
                    alert.IsSendingResponse = false;
                    if (!tcs.TrySetException(e))
                        ErrorHandler.LoggingErrorHandler.Handle(e);
                }
            });

            return tcs.Task;
        }

        public async Task AcknowledgeAsync(SingleLocationRequest locationRequest, CancellationToken token = default(CancellationToken))
        {
            await SendResponseAsync(InnerAcknowledgeAsync, locationRequest, token);
        }

        /// <summary>
        /// Location is optional: no request or no position fix sends null.
        /// </summary>
        async Task<LocationPod> GetLocationPodAsync(SingleLocationRequest locationRequest)
        {
            if (locationRequest == null)
                return null;
            var position = await locationRequest.GetPositionAsync();
            return position == null ? null : new LocationPod(position);
        }

        /// <summary>
        /// Does nothing once the alert has been acknowledged or answered. Status changes only after
        /// the server accepts the call.
        /// </summary>
        async Task InnerAcknowledgeAsync(LocationPod location)
        {
            if (alert.HasReplied)
                return;
            await alertsService.NotifyAcknowledgedAsync(alert, location);
            alert.Status = AlertStatus.Acknowledged;
            alert.Replied = DateTime.UtcNow;
            await events.AddEvent(alert);
        }

        public async Task RespondAsync(ResponseOption response, SingleLocationRequest locationRequest, CancellationToken token = default(CancellationToken))
        {
            await SendResponseAsync(async location => { await InnerRespondAsync(response, location); }, locationRequest, token);
        }

        /// <summary>
        /// Records which option was picked so SelectedResponseString can show it.
        /// </summary>
        async Task InnerRespondAsync(ResponseOption response, LocationPod location, CancellationToken token = default(CancellationToken))
        {
            await alertsService.RespondAsync(alert, response, location, token);
            alert.Status = AlertStatus.Response;
            alert.RepliedResponseRemoteId = response.RemoteId;
            alert.Replied = DateTime.UtcNow;
            await events.AddEvent(alert);
        }
    }
}
