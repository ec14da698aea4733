/*
 * Publishes an alert for a scenario through the organization's publishing service and records the
 * result on a PublishEvent. The event is created in the constructor from the scenario's alert
 * template. ExecuteAsync fills in its alert ids and status from the service response, then calls
 * the caller's update callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.Interface.Publishing;


namespace GarvaRel.Shared.UserTasks
{
    public class PublishAlertUserTask : IUserTask
    {
        private readonly PublishEvent userEvent;
        private readonly Scenario scenario;
        private IPublishingService publishService;
        private readonly OrganizationConnection orgConnection;
        private readonly Func<Error, Task<bool>> executeOnError; 

        /// <summary>
        /// Holds the response of the last ExecuteAsync call, so callers can inspect error details
        /// after a failure.
        /// </summary>
        public RemoteIWSAPIResponse<AlertData> publishingResponse;

        public PublishAlertUserTask(OrganizationConnection orgConn, Scenario scenario, Func<Error, Task<bool>> executeOnError)
        {
            this.scenario = scenario;
            this.orgConnection = orgConn;
            this.executeOnError = executeOnError;
            userEvent = new PublishEvent(orgConn.OrganizationId, scenario.AlertTemplate);
        }

        /// <summary>
        /// The service is fetched again on each run. It must be initialised beforehand, or the call
        /// throws before any status is set. If PublishAsync throws, updateEvent is not called and
        /// the event keeps its previous status.
        /// </summary>
        public async Task ExecuteAsync(Func<Task> updateEvent, CancellationToken token = default(CancellationToken))
        {
            publishService = await orgConnection.GetPublishService();
            if (publishService == null)
            {
                throw new InvalidOperationException("Publish service not initialized. Use OrganizationConnection.InitPublishServiceAsync to initialize it");
            }
            publishingResponse = await publishService.PublishAsync(scenario, executeOnError, token);
            // On success, the ids of the published alert are copied onto the event. Otherwise only
            // the error status code is logged and the event is marked Failed.
            if (publishingResponse.IsResponseSuccess())
            {
                userEvent.AlertId = publishingResponse.Result.Id;
                userEvent.Auid = publishingResponse.Result.Auid;
                userEvent.Status = UserEventStatus.Completed;
            }
            else
            {
                Logger.Info("Publish Alert User Task:" + publishingResponse.ErrorStatusCode.ToString());
                userEvent.Status = UserEventStatus.Failed;
            }

            await updateEvent();
        }
        /// <summary>
        /// This task only supports the parameterless update callback.
        /// </summary>
        public Task ExecuteAsync(Func<bool, Task> updateEvent, CancellationToken token = default(CancellationToken))
        {
            throw new NotSupportedException();
        }
        public string Name => "Publish Alert";
        public EventWithStatus Event => userEvent;
    }
}
