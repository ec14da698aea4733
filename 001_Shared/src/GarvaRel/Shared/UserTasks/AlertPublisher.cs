/*
 * Wraps a scenario in a publish-alert user task and hands it to a runner bound to the same
 * organization connection. The caller's error callback, which takes an Error and returns a
 * Task<bool>, is passed into each task.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.UserTasks
{
    /// <summary>
    /// Publishes an alert created from a <see cref="Scenario"/>.
    /// </summary>
    public class AlertPublisher
    {
        private readonly OrganizationConnection orgConnection;
        private readonly UserTaskRunner runner;
        private readonly Func<Error, Task<bool>> executeOnError;

        public AlertPublisher(
            OrganizationConnection orgConnection,
            Func<Error, Task<bool>> executeOnError)
        {
            this.orgConnection = orgConnection;
            this.executeOnError = executeOnError;
            this.runner = new UserTaskRunner(orgConnection);
        }

        public async Task PublishAsync(Scenario scenario)
        {
            // A new task is built on each call, so every publish carries its own scenario while
            // sharing the runner and callback.
            var publishAlertTask = new SimplePublishAlertUserTask(orgConnection, scenario, executeOnError);
            await runner.ExecuteAsync(publishAlertTask);
        }
    }
}
