/*
 * Publishes a scenario's alert template through the organization's publishing service as a user
 * task run by the task runner. The constructor builds a PublishEvent from the organization id and
 * the template. ExecuteAsync fetches the service, publishes, and records either the new alert id
 * with a Completed status or a Failed status on that event. It then calls the supplied updateEvent
 * callback so the runner can store the result. The boolean-callback overload throws, so the task
 * only works through the runner path that passes a parameterless callback.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface.Publishing;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.UserTasks
{
    public class SimplePublishAlertUserTask : IUserTask
    {
        private readonly PublishEvent userEvent;
        private readonly Scenario scenario;
        private IPublishingService publishService;
        private readonly OrganizationConnection orgConn;
        /// <summary>
        /// Handed unchanged to PublishAsync along with the cancellation token.
        /// </summary>
        private readonly Func<Error, Task<bool>> executeOnError;

        public SimplePublishAlertUserTask(OrganizationConnection orgConn, Scenario scenario, Func<Error, Task<bool>> executeOnError)
        {
            this.scenario = scenario;
            this.orgConn = orgConn;
            this.executeOnError = executeOnError;
            userEvent = new PublishEvent(orgConn.OrganizationId, scenario.AlertTemplate);
        }

        public async Task ExecuteAsync(Func<Task> updateEvent, CancellationToken token = default)
        {
            // The service is fetched on each run; a null result throws before the event status is
            // touched.
            publishService = await orgConn.GetPublishService();
            if (publishService == null)
            {
                throw new InvalidOperationException("Publish service not initialized. Use OrganizationConnection.InitPublishServiceAsync to initialize it");
            }
            var response = await publishService.PublishAsync(scenario.Id, scenario.AlertTemplate, scenario.AlertTemplate.Responses, executeOnError, token);
            if (response.IsResponseSuccess())
            {
                userEvent.AlertId = response.Result.Id;
                userEvent.Status = UserEventStatus.Completed;
            }
            else
            {
                userEvent.Status = UserEventStatus.Failed;
            }
            // Runs after both success and failure, but is skipped if PublishAsync throws.
            await updateEvent();
        }

        public Task ExecuteAsync(Func<bool, Task> updateEvent, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }

        public string Name => "Publish Alert";

        public EventWithStatus Event => userEvent;
    }
}
