/*
 * Sends a report's media items and keeps the report event's status up to date while doing so. For
 * each item, SendMediaInfoAsync marks it in progress and waits for any pending processing of the
 * item. It then posts the item as a description or a file and records the final status on the
 * item. The event is passed to organizationConnection.Events.AddEvent at each stage, so observers
 * see the status change. SendAllMediaAsync starts one such send per media item at the same time
 * and waits for all of them.
 */
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace GarvaRel.Shared.UserTasks
{
    public class MediaSender
    {
        private OrganizationConnection organizationConnection ;
        public MediaSender(OrganizationConnection organizationConnection)
        {
            this.organizationConnection = organizationConnection;
        }

        /// <summary>
        /// Sends one media item. Its outcome is recorded on media.Status (Completed, Cancelled or
        /// Failed) rather than thrown. Only exceptions that escape the inner handlers are rethrown,
        /// and only after the final AddEvent.
        /// </summary>
        public async Task SendMediaInfoAsync<TEvent>(TEvent reportEvent, ReportMediaInfo media)
            where TEvent :EventWithReport, new()
        {
            // A new EventService is built for each call, using the connection's server and its
            // location-update setting.
            var eventService = new EventService(organizationConnection.Server, organizationConnection.Configuration.IsUpdateLocationAllowed);
            Exception exception = null;
            try
            {
                try
                {
                    // The source is stored on the media item so that code holding the item can
                    // cancel the send. It is disposed when this block ends.
                    using (media.TokenSource = new CancellationTokenSource())
                    {
                        media.Status = MediaStatus.InProgress;
                        // Publishes the event as soon as the item is marked InProgress, before any
                        // waiting on processing.
                        await organizationConnection.Events.AddEvent(reportEvent);
                        if (!media.IsProcessed)
                        {
                            Logger.Verbose("Waiting for media processing to finish: " + media.FileName);
                            // With no processing task yet, one is started under this send's token.
                            // An existing task is instead linked so that cancelling this send
                            // cancels it too.
                            if (media.ProcessingTask == null)
                            {
                                await media.InitMediaTask(media.TokenSource.Token);
                            }
                            else
                            {
                                media.TokenSource.Token.Register(media.ProcessingTask.Cancel);
                            }
                            // Waits for the processing observable to complete. Cancellation
                            // surfaces as OperationCanceledException and leads to the Cancelled
                            // status.
                            await media.ProcessingTask.LastOrDefaultAsync();
                            await organizationConnection.Events.AddEvent(reportEvent);
                            Logger.Verbose("Media processing finished");
                        }

                        // Text items carry their content in Comment, so they are posted as the
                        // report description instead of as a file.
                        if(media.Type == MediaType.Text)
                            await eventService.PostDescriptionAsync(reportEvent.Report, media.Comment, media.TokenSource.Token);
                        else
                            await eventService.PostFileAsync(reportEvent.Report, media, media.TokenSource.Token);

                        media.Status = MediaStatus.Completed;
                    }
                    // Reached only on success; on cancel or failure the disposed source stays
                    // assigned to the item.
                    media.TokenSource = null;
                }
                catch (OperationCanceledException)
                {
                    Logger.Info("User Cancelled Media Send");
                    media.Status = MediaStatus.Cancelled;
                }
                catch (Exception e)
                {
                    Logger.Warn(new LoggerParams().WithMessage("Failed Media Send").WithExcpetion(e));
                    media.Status = MediaStatus.Failed;
                }
            }
            catch (Exception e)
            {
                exception = e;
            }

            // Runs on every path, so the final status of the item is published even after
            // cancellation or failure.
            await organizationConnection.Events.AddEvent(reportEvent);

            if (exception != null)
                throw exception;
        }

        /// <summary>
        /// All sends run at once. Since SendMediaInfoAsync records failures on each item, one
        /// failed item does not stop the others. One more AddEvent follows after all have finished.
        /// </summary>
        public async Task SendAllMediaAsync(ReportEvent reportEvent)
        {
            var media = reportEvent.Report.Media;
            var tasks = new List<Task>();

            foreach (var ri in media)
            {
                tasks.Add(SendMediaInfoAsync<ReportEvent>(reportEvent, ri));
            }
            await Task.WhenAll(tasks);
            await organizationConnection.Events.AddEvent(reportEvent);
        }
    }
}
