/*
 * Adds location to SendReport. It attaches a first position to the event, posts the report through
 * the base task and stamps whether it went out with or without a location. It then starts a
 * background step that waits for a second position. If one arrives, that step posts the report
 * again with the better location. The background step is not awaited, so ExecuteAsync returns
 * after the first post.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static GarvaRel.Shared.ErrorManagement.ErrorHandler;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.UserTasks
{
    public class SendReportWithLocation : SendReport
    {
        private readonly ILocationRequest locationRequest;
        /// <summary>
        /// Refers to the same event the base class posts, so locations set here are included in the
        /// base post.
        /// </summary>
        private readonly EventWithReport userEvent;

        public SendReportWithLocation(OrganizationConnection orgConnection, EventWithReport userEvent, ILocationRequest locationRequest)
            : base(orgConnection, userEvent)
        {
            this.userEvent = userEvent;
            if (locationRequest == null)
            {
                throw new ArgumentException("location request is null");
            }
            this.locationRequest = locationRequest;
        }

        private async Task InitLocationAsync(CancellationToken token)
        {
            var position = await locationRequest.GetFirstPosition(token);
            UpdateEventLocation(position);
        }
        
        private void UpdateEventLocation(Position p)
        {
            if(p == null)
                return;
            var location = new LocationPod(p);
            userEvent.Location = location;
        }

        /// <summary>
        /// Returns false when no second position is available, so that no second post is made.
        /// </summary>
        private async Task<bool> UpgradeLocationAsync(CancellationToken token)
        {
            var position = await locationRequest.GetSecondPosition(token);
            if (position == null)
                return false;
            UpdateEventLocation(position);
            return true;
        }

        public override async Task ExecuteAsync(Func<Task> onUpdateEventAsync, CancellationToken token = default(CancellationToken))
        {
            // Built from the caller's token. Only its Token is used, for the background upgrade
            // step below.
            var cancellationSource = new MessageBusCancellationTokenSource<DisconnectEvent>(token);
            using (token.Register(locationRequest.Cancel))
            {
                await InitLocationAsync(token);
                // Posts the report with whatever location the first lookup gave, or with none if
                // it returned null.
                await base.ExecuteAsync(onUpdateEventAsync, token);
                
                if (userEvent.HasLocation)
                {
                    Logger.Info(this.Name + " - Event sent with location.");
                    userEvent.EventTimeWithLocation = DateTime.UtcNow;
                }
                else
                {
                    Logger.Info(this.Name + " - Event sent without location.");
                    userEvent.EventTimeWithoutLocation = DateTime.UtcNow;
                }
            }
            // Not awaited. The upgrade runs after ExecuteAsync has returned and handles its own
            // exceptions.
            UpgradeLocationAndUpdateAsync(onUpdateEventAsync, cancellationSource.Token);
        }

        /// <summary>
        /// An async void method, so the caller cannot observe it. Any failure is caught here and
        /// logged.
        /// </summary>
        private async void UpgradeLocationAndUpdateAsync(Func<Task> onUpdateEventAsync, CancellationToken token)
        {
            try
            {
                using (token.Register(locationRequest.Cancel))
                {
                    if (!await UpgradeLocationAsync(token))
                        return;
                    Logger.Verbose(this.Name + " - location upgraded - sending new location");
                    // Posts the report again, now with the upgraded location. This runs the base
                    // status handling and update callbacks once more.
                    await base.ExecuteAsync(onUpdateEventAsync, token);
                    Logger.Info(this.Name + " - upgraded location sent.");
                    userEvent.EventUpdateWithLocation = DateTime.UtcNow;
                    await onUpdateEventAsync();
                }
            }
            catch (TaskCanceledException)
            {
                Logger.Verbose(this.Name + " cancelled. Will not upgrade location");
            }
            catch (Exception e)
            {
                LoggingErrorHandler.Handle(this.Name + " failed to upgrade location", e);
            }
        }
    }
}
