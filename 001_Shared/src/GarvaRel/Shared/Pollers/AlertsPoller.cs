/*
 * Polls the server for new alerts for the current user, resuming from the highest alert checkpoint
 * stored locally for the organization. Each batch is split in two. LOCATION_TRACKING entries are
 * saved as schedules and processed once per batch. Every other entry is mapped to an Alert and
 * passed to Events in one AddAlerts call. The checkpoint the server returns goes back to the base
 * Poller, and errors are logged as UnknownGeneric.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Shared.Pollers
{
    /// <summary>
    /// Response shape of the alerts call: the checkpoint returned with this batch and the delivery
    /// tasks it contains.
    /// </summary>
    public class GetAlertsResult
    {
        public long Checkpoint { get; set; }
        public List<RemoteTaskDeliveryInfo> DeliveryTasks { get; set; }
    }

    public class AlertsPoller : Poller<GetAlertsResult>
    {
        private readonly Events events;
        private readonly int organizationId;
        private readonly OrganizationUser user;
        private readonly string orgCode;
        private readonly ErrorHandler errorHandler = ErrorHandler.LoggingErrorHandler;
        /// <summary>
        /// Set during a batch when any location tracking schedule is saved; decides whether the
        /// batch triggers ProcessLocationTrackingAlertAsync.
        /// </summary>
        private bool isLocationAccessAlertReceived = false;

        public AlertsPoller(AuthorizedPssServer server, Organization organization, Events events)
            : base(server, organization.GetAlertsInterval)
        {
            this.events = events;
            organizationId = organization.Id;
            this.orgCode = organization.Code;
            user = server.User;
        }

        protected override async Task<InitResult> InitAsync()
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            // COALESCE makes an organization with no stored alerts start at checkpoint 0;
            // otherwise polling resumes from the largest stored value, e.g. rows with 40 and 57
            // give 57.
            SetCheckpoint(await dao.ExecuteScalarAsync<long>("SELECT COALESCE(max(checkpoint), 0) from alert where organizationid=?", organizationId));
            Logger.Info($"AlertsPoller started for organization");
            return InitResult.RefreshNow;
        }

        protected override async Task<RemoteResponse<GetAlertsResult>> GetAsync(AuthorizedPssServer server, long checkpoint, CancellationToken token)
        {
            // The literal 000 segment is sent as is; only recipientId and checkpoint come from the
            // dictionary.
            return await server.GetAsync<GetAlertsResult>("/api/alerts/witharchived/{recipientId}/000/{checkpoint}",
                                                          new Dictionary<string, object>
                                                          {
                                                              { "recipientId", user.UserId },
                                                              { "checkpoint", checkpoint },
                                                          }, token);
        }

        protected override async Task<long> HandleResponseAsync(RemoteResponse<GetAlertsResult> response, CancellationToken token)
        {
            long newCheckpoint = response.Result.Checkpoint;
            // An empty batch still advances the checkpoint but skips both the location tracking
            // step and AddAlerts.
            if (response.Result.DeliveryTasks.Count == 0)
            {                
                return newCheckpoint;
            }
            var alerts = new List<Alert>();
            // Reset per batch so a schedule saved in an earlier response does not trigger
            // processing again.
            isLocationAccessAlertReceived = false;
            foreach (RemoteTaskDeliveryInfo t in response.Result.DeliveryTasks)
            {
                // Location tracking entries never become Alerts; only a successful save marks the
                // batch, so a batch whose saves all fail skips processing.
                if(!string.IsNullOrEmpty(t.AlertMessageInfo.AlertType) && t.AlertMessageInfo.AlertType.Equals("LOCATION_TRACKING"))
                {
                    Logger.Info("*****LocationTracking: Schedule received with Alert Id:" + t.AlertMessageInfo.AlertId);
                    var isSuccessful = await LocationTrackingViewModel.Instance.SaveOrUpdateLocationTrackingInDbAsync(t, orgCode, user);
                    if(isSuccessful)
                    {
                        Logger.Verbose("*****LocationTracking: Schedule has been save/updated in DB.");
                        isLocationAccessAlertReceived = true;
                    }
                }
                else
                {
                    // Every other entry is mapped with the organization id and kept, whatever its
                    // type; the type checks below only change the log message.
                    Alert alert = t.Map(organizationId);
                    if (alert.Type == EventType.Alert)
                    {
                        Logger.Info("Alert received with Delivery Task ID: " + alert.RemoteId + " And Alert Id:" + t.AlertMessageInfo.AlertId);
                    }
                    else if (alert.Type == EventType.PersonnelAccountabilityEvent)
                    {
                        Logger.Info("PA event received with  Delivery Task ID: " + alert.RemoteId + " And Alert Id:" + t.AlertMessageInfo.AlertId);
                    }
                    alerts.Add(alert);
                }
            }
            // Processing runs at most once per batch, after all schedules are saved, e.g. three
            // schedules in one response cause one call.
            if(isLocationAccessAlertReceived)
            {
                Logger.Info("*****LocationTracking: Start processing SLA Alert");
                isLocationAccessAlertReceived = false;
                await LocationTrackingViewModel.Instance.ProcessLocationTrackingAlertAsync();
            }
            else
            {
                Logger.Verbose("*****LocationTracking: There is no schedule to process");
            }
            // Called even when the list is empty, which happens when every entry in the batch was
            // a location tracking schedule.
            await events.AddAlerts(alerts);
            return newCheckpoint;
        }

        protected override void HandleError(Exception e)
        {
            errorHandler.Handle(e, Error.UnknownGeneric);
        }
    }
}
