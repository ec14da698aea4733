/*
 * Posts follow-up descriptions for an emergency event that already has a server Id, and only
 * within one hour of its Start. Each description is added as a text media item to the event's
 * report, and the event is then passed to OrganizationConnection.Instance.Events.AddEvent. After
 * that the text is posted through an EventService. All of this runs on a background task, returned
 * in a CancellableTask together with its linked cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using JetBrains.Annotations;

namespace GarvaRel.Shared.Model
{
    public class EmergencyEventUpdater
    {
        [NotNull] private readonly EmergencyEvent emergencyEvent;
        [NotNull] private readonly CancellationToken mainToken;
        [NotNull] private readonly EventService eventService;
            
        /// <summary>
        /// Should only be called after event was sent to PSS and data received.
        /// Otherwise event ID will be 0.
        /// Service will take control over <paramref name="emergencyEvent"/> report and will change it without synchronization - no other threads are welcome.
        /// </summary>
        public EmergencyEventUpdater(AuthorizedPssServer server, [NotNull] EmergencyEvent emergencyEvent, CancellationToken token)
        {
            this.emergencyEvent = emergencyEvent;
            if (emergencyEvent.Id == 0)
            {
                throw new InvalidOperationException("Can't update event that was not sent to PSS. Use SendEvent to send the event first.");
            }
            eventService = new EventService(server, OrganizationConnection.Instance.Configuration.IsUpdateLocationAllowed);
            mainToken = token;
        }

        /// <summary>
        /// The comparison is strict: an event started at 10:00 UTC can be updated at 10:59 but not
        /// from 11:00 on.
        /// </summary>
        public bool CanUpdate => emergencyEvent.Start.AddHours(1) > DateTime.UtcNow;

        private void verifyCanUpdate()
        {
            if (!CanUpdate)
            {
                throw new InvalidOperationException("Can't update an emergency event which is older than 1 hour. Current event was created at " + emergencyEvent.Start);
            }
        }

        private async Task AddTextToEvent(string text)
        {
            ReportMediaInfo info = ReportMediaInfo.CreateTextInfo(text);
            await AddMediaToEvent(info);
        }

        private async Task AddMediaToEvent(ReportMediaInfo info)
        {
            Report report = emergencyEvent.Report;
            // Only the append is locked. The await below stays outside the lock because C# does
            // not allow await inside a lock block.
            lock (emergencyEvent)
            {
                report.Media.Add(info);
            }
            await OrganizationConnection.Instance.Events.AddEvent(emergencyEvent);
        }

        public CancellableTask AddDescription(string text)
        {
            verifyCanUpdate();
            // Cancelling either mainToken or the returned CancellableTask cancels this linked
            // token, which gates both the start of Task.Run and the server post.
            CancellationTokenSource tokenSource = CancellationTokenSource.CreateLinkedTokenSource(mainToken);
            Task task = Task.Run(async () =>
            {
                Report report = emergencyEvent.Report;
                await AddTextToEvent(text);
                Logger.Info("Emergency - Media Sent");
                // The post runs only after AddEvent completes. If adding the text throws, nothing
                // is posted and the exception faults the returned task.
                await eventService.PostDescriptionAsync(report, text, tokenSource.Token);
                Logger.Info("Emergency - Media Success");
            }, tokenSource.Token);
            return new CancellableTask(task, tokenSource);
        }
    }
}
