/*
 * Posts an event's report as a user task and keeps the event's status in step. The callback is
 * called before the post and again in finally. Cancellation becomes the Cancelled status, while
 * any other exception sets Failed and is rethrown after the final callback. SendReportWithLocation
 * overrides ExecuteAsync and calls this version for each post.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services;

namespace GarvaRel.Shared.UserTasks
{
    public class SendReport : IUserTask
    {
        private readonly ReportPoster poster;
        private readonly EventWithReport userEvent;

        public SendReport(Utils.OrganizationConnection orgConnection, EventWithReport userEvent)
        {
            this.poster = new ReportPoster(orgConnection);
            this.userEvent = userEvent;
        }
        
        /// <summary>
        /// For example, if the post throws, Status becomes Failed, onUpdateEventAsync runs a second
        /// time, and then the exception is rethrown. A cancelled post does not throw.
        /// </summary>
        public virtual async Task ExecuteAsync(Func<Task> onUpdateEventAsync, CancellationToken token = default(CancellationToken))
        {
            Exception exception = null;
            try
            {
                await onUpdateEventAsync();
                await poster.PostAsync(userEvent.Report, token);
                userEvent.Status = UserEventStatus.Completed;
            }
            catch (OperationCanceledException)
            {
                userEvent.Status = UserEventStatus.Cancelled;
            }
            catch (Exception e)
            {
                exception = e;
                Logger.Error(this.Name + " failed to execute task", e);
                userEvent.Status = UserEventStatus.Failed;
            }
            finally
            {
                await onUpdateEventAsync();
                if (exception != null)
                    throw exception;
            }
        }

        /// <summary>
        /// Only the parameterless update callback is supported.
        /// </summary>
        public Task ExecuteAsync(Func<bool, Task> updateEvent, CancellationToken token = new CancellationToken())
        {
            throw new NotSupportedException();
        }

        public string Name => this.userEvent.Type.ToString();
        public EventWithStatus Event => this.userEvent;
    }
}
