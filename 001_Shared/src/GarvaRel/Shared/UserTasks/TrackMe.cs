/*
 * Runs a time-limited location-tracking session as a user task. Tracking either starts a new
 * session for a given duration or resumes an existing TrackingEvent, and in both cases hands a
 * TrackMeUserTask to a UserTaskRunner. TrackMeUserTask.ExecuteAsync builds a
 * LocationTrackingRequest whose callbacks drive the rest. UpdatePosition posts each fix to the
 * server and records it on the event, and CreateStopEvent adds a separate stop event when tracking
 * ends. The scheduled finish time is read from the event through a delegate, and the device
 * background-task mode is switched for the session and restored in a finally block.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using System.Threading;
using Plugin.Geolocator.Abstractions;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Location;
using GarvaRel.Source.Utils;
using GarvaRel.Shared.Services;

namespace GarvaRel.Shared.UserTasks
{
    public class Tracking
    {
        private readonly OrganizationConnection orgConnection;
        private readonly UserTaskRunner runner;

        public Tracking(OrganizationConnection orgConnection)
        {
            this.orgConnection = orgConnection;
            // One runner per Tracking instance, so started and resumed sessions go to the same
            // event collection.
            runner = new UserTaskRunner(orgConnection);
        }

        public async Task StartTracking(TimeSpan duration)
        {
            var trackMeUserTask = new TrackMeUserTask(orgConnection, duration);
            await runner.ExecuteAsync(trackMeUserTask);
        }

        public async Task ContinueTracking(TrackingEvent ev)
        {
            var trackMeUserTask = new TrackMeUserTask(orgConnection, ev);
            await runner.ExecuteAsync(trackMeUserTask);
        }

    }

    /// <summary>
    /// Exposes trackingEvent as Event, so the runner marks it InProgress before ExecuteAsync and
    /// stores it again afterwards.
    /// </summary>
    public class TrackMeUserTask : IUserTask
    {
        private readonly TrackingEvent trackingEvent;
        private readonly OrganizationConnection orgConnection;
        private readonly EventService eventsService;
        /// <summary>
        /// Assigned in ExecuteAsync before tracking starts, so UpdatePosition can push each fix
        /// through the runner's callback.
        /// </summary>
        private Func<Task> updateEvent;
        /// <summary>
        /// Seconds are read from the singleton connection's configuration, not from the connection
        /// passed to the constructor.
        /// </summary>
        private TimeSpan heartbeat = TimeSpan.FromSeconds(OrganizationConnection.Instance.Configuration.TrackingInterval);
        private TimeSpan throttle = TimeSpan.FromSeconds(5);
        private const int distanceMinChange = 100;

        public TrackMeUserTask(OrganizationConnection orgConnection, TimeSpan duration)
        {
            Logger.Info("Start Tracking Event");
            this.orgConnection = orgConnection;
            eventsService = new EventService(orgConnection.Server, orgConnection.Configuration.IsUpdateLocationAllowed);
            // A fresh event is built from the duration; the resume constructor instead keeps the
            // caller's event and its scheduled finish time.
            trackingEvent = new TrackingEvent(orgConnection.OrganizationId, duration);
            Logger.Info("TrackMe event started");

            string received = null;

            Logger.Info("Received value: " + received);
        }

        public TrackMeUserTask(OrganizationConnection orgConnection, TrackingEvent ev)
        {
            Logger.Info("Continue Tracking Event");
            this.orgConnection = orgConnection;
            eventsService = new EventService(orgConnection.Server, orgConnection.Configuration.IsUpdateLocationAllowed);
            trackingEvent = ev;
        }

        private void Log(string message, TimeSpan timeLeft)
        {
            Logger.Verbose(new LoggerParams()
                          .WithMessage(message)
                          .WithParam("Scheduled finish time", trackingEvent.ScheduledFinishTime.ToString())
                          .WithParam("Time left", timeLeft.ToString())
                          );
        }

        public async Task ExecuteAsync(Func<Task> updateEvent, CancellationToken token = default)
        {
            var environment = DiContainer.Default.Resolve<IDeviceUtils>();
            try
            {
                // Used only for the log line; the actual stop time comes from the
                // scheduledStopTime delegate.
                var timeLeft = trackingEvent.GetTimeLeft();
                Log("Start tracking", timeLeft);
                var locationRequest = new LocationTrackingRequest(
                    heartbeatInterval: heartbeat,
                    throttlingInterval: throttle,
                    scheduledStopTime: () => trackingEvent.ScheduledFinishTime,
                    updatePositionAction: (position) => UpdatePosition(position),
                    StopEvent: (position) => CreateStopEvent(position)
                    );
                this.updateEvent = updateEvent;
                // Switched with false here and with true in finally, so the setting is restored
                // whether tracking completes, is cancelled or throws.
                environment.ExecuteBackgroundTask(false);
                // Cancelling the runner's token stops the request; an OperationCanceledException
                // from StartTracking then leaves the status as it was instead of Completed.
                token.Register(() => locationRequest.StopTracking());
                try
                {
                    await locationRequest.StartTracking();
                    trackingEvent.Status = UserEventStatus.Completed;
                }
                catch (OperationCanceledException)
                {
                    //cancelled by user
                }
            }
            catch (Exception e)
            {
                // Any other failure marks the event Failed and is rethrown, so the runner's final
                // store step after ExecuteAsync is not reached.
                Logger.Warn("User Location Tracking Failure: " + e);
                trackingEvent.Status = UserEventStatus.Failed;
                throw e;
            }
            finally
            {
                environment.ExecuteBackgroundTask(true);
            }
        }

        public string Name => "Track Me";

        public EventWithStatus Event => trackingEvent;

        private async void SendLocation(DateTime time, Position position)
        {
            try
            {
                // Posts only while the singleton connection reports tracking. Failures are logged
                // with PssPostUserTrackingFail and not rethrown, so a lost post does not end the
                // session.
                if (OrganizationConnection.Instance.IsTracking)
                {
                    await eventsService.PostTrackingEventAsync(position, time);
                    Logger.Info("User Location Tracking Sent");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.LoggingErrorHandler.Handle(ex, Error.PssPostUserTrackingFail);
            }
        }

        private async void UpdatePosition(Position position)
        {
            // Becomes true only when the event has no location yet. This makes Location and
            // TrackingInterval be set from the first fix only, while LastRecoredLocation follows
            // every fix.
            var isHasLocation = false;
            if (!trackingEvent.HasLocation)
            {
                isHasLocation = true;
            }
            GeolocatorWrapper geolocatorWrapper = new GeolocatorWrapper();
            // With geolocation disabled the fix is dropped: nothing is posted, recorded or
            // updated.
            if (geolocatorWrapper.IsGeolocationEnabled)
            {
                // Not awaited, so the post runs alongside the event update below.
                SendLocation(DateTime.UtcNow, position);
                // A null position still updates the report time and sets the last recorded
                // location to null.
                LocationPod lastLocation = position!=null ? new LocationPod(position):null;
                if (isHasLocation)
                {
                    trackingEvent.Location = lastLocation;
                    trackingEvent.TrackingInterval = OrganizationConnection.Instance.Configuration.TrackingInterval;
                }

                trackingEvent.LastReportedLocationTime = DateTime.UtcNow;
                trackingEvent.LastRecoredLocation = lastLocation;
                try
                {
                    // Update failures are only logged, keeping the tracking session running.
                    await updateEvent();
                }
                catch (Exception ex)
                {
                    Logger.Warn("User Location Tracking event update failure: " + ex);
                }
            }
        }

        private async void CreateStopEvent(Position position)
        {
            if (OrganizationConnection.Instance.IsTracking)
            {
                // The stop event is a separate TrackingEvent built from the last report time. The
                // original event is marked Completed before the new one is added.
                var trackingStopedEvent = new TrackingEvent(orgConnection.OrganizationId, trackingEvent.LastReportedLocationTime);
                LocationPod lastLocation = position != null ? new LocationPod(position) : null;
                trackingStopedEvent.Location = lastLocation;
                trackingEvent.Status = UserEventStatus.Completed;
                await orgConnection.Events.AddEvent(trackingStopedEvent);
            }
        }

        /// <summary>
        /// Unsupported, so this task runs only through UserTaskRunner.ExecuteAsync.
        /// </summary>
        public Task ExecuteAsync(Func<bool, Task> updateEvent, CancellationToken token = default)
        {
            throw new NotSupportedException();
        }
    }
}
