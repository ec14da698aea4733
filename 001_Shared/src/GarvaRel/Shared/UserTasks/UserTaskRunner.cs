/*
 * Runs user tasks while keeping their events in the organization's event collection. Both entry
 * points mark the task's event InProgress, attach a fresh cancellation source and add the event
 * before starting the task. They then pass the task a callback that writes the event back when the
 * task calls it. ExecuteAsync pairs with tasks using the parameterless callback and stores or
 * removes the event once the task returns. UserTaskExecuteAsync pairs with the boolean callback
 * and leaves final storage to the task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.UserTasks
{
    public class UserTaskRunner
    {
        private readonly Events events;

        public UserTaskRunner(OrganizationConnection orgConn)
        {
            events = orgConn.Events;
        }

        private async Task InitEvent(EventWithStatus userEvent, CancellationTokenSource tokenSource)
        {
            userEvent.Status = UserEventStatus.InProgress;
            // Storing the source on the event lets whoever holds the event cancel the task through
            // the token passed to it.
            userEvent.TokenSource = tokenSource;
            await events.AddEvent(userEvent);
        }

        private async Task UpdateEventAsync(EventWithStatus userEvent)
        {
            // Updates go through AddEvent, the same call used for the initial insert.
            await events.AddEvent(userEvent);
        }

        public async Task ExecuteAsync(IUserTask userTask)
        {
            var tokenSource = new CancellationTokenSource();
            var userEvent = userTask.Event;
            await InitEvent(userEvent, tokenSource);
            Logger.Info(userTask.Name + " - started");
            await userTask.ExecuteAsync(async () => await UpdateEventAsync(userEvent), tokenSource.Token);
            Logger.Info(userTask.Name + " - finished");
            // Only events flagged ShouldRemoveOnCancel that finish Cancelled are dropped. Any
            // other status, including Failed, is stored again when the task returns normally.
            if (userEvent.ShouldRemoveOnCancel && userEvent.Status == UserEventStatus.Cancelled)
            {
                await events.RemoveEvent(userEvent);
            }
            else
            {
                await events.AddEvent(userEvent);
            }
        }

        private async Task UpdateEventAsync(EventWithStatus userEvent, bool shouldRemove)
        {
            // The task chooses: true removes the event, false stores it again.
            if (shouldRemove)
            {
                await events.RemoveEvent(userEvent);
            }
            else
            {
                await events.AddEvent(userEvent);
            }
        }

        public async Task UserTaskExecuteAsync(IUserTask userTask)
        {
            var tokenSource = new CancellationTokenSource();
            var userEvent = userTask.Event;
            await InitEvent(userEvent, tokenSource);
            Logger.Info(userTask.Name + " - started");
            await userTask.ExecuteAsync(async (bool shouldRemove) => await UpdateEventAsync(userEvent, shouldRemove), tokenSource.Token);
            Logger.Info(userTask.Name + " - finished");
        }
    }
}
