/*
 * Drives one location-tracking session on top of a geolocator wrapper. It forwards positions to a
 * caller-supplied action no more often than a heartbeat interval and ends the session once a
 * caller-supplied stop time passes. StartTracking starts listening and then waits on a
 * TaskCompletionSource. Each position event stores the latest position and either sends it or,
 * after the stop time, calls StopTracking. StopTracking sends the last position, raises the stop
 * callback and cancels that source, which ends the wait in StartTracking.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Model
{
    public class LocationTrackingRequest
    {
        /// <summary>
        /// The stop time is passed as a delegate, so it is re-read on every position event and can
        /// change while tracking runs.
        /// </summary>
        public LocationTrackingRequest(TimeSpan heartbeatInterval, TimeSpan throttlingInterval, Func<DateTime> scheduledStopTime, Action<Position> updatePositionAction, Action<Position> StopEvent)
        {
            stopEvent = StopEvent;
            this.updatePositionAction = updatePositionAction;
            this.throttlingInterval = throttlingInterval;
            trackingInterval = heartbeatInterval;
            geolocator = new GeolocatorWrapper();
            // Starting from DateTime.MinValue makes the very first position event count as an
            // elapsed interval, so it is sent at once.
            lastUpdate = DateTime.MinValue;
            this.scheduledStopTime = scheduledStopTime;
        }

        /// <summary>
        /// The returned task only ends through StopTracking, which cancels it, so awaiting callers
        /// see a cancellation exception rather than a normal completion.
        /// </summary>
        public async Task StartTracking()
        {
            locationChangedEventOccuredCount = 0;
            locationPostedOnServerCount = 0;
            geolocator.DesiredAccuracy = 1;
            geolocator.StartListening(HandlePositionChanged, LocationUpdateType.TrackMe);
            await tcs.Task;
        }

        /// <summary>
        /// Sends the final stored position before raising the stop callback; if no position ever
        /// arrived, SendPosition only logs and the callback receives null.
        /// </summary>
        public void StopTracking()
        {
            Logger.Verbose("Tracking - stop tracking called");
            stopCts.Cancel();

            geolocator.StopListening(LocationUpdateType.TrackMe);
            SendPosition();
            this.stopEvent.Invoke(lastPosition);

            stopTrackingTime = DateTime.UtcNow;
            Logger.Info("Stop Time: " + stopTrackingTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
            // TrySetCanceled releases the caller awaiting StartTracking; it does not throw if the
            // task has already been cancelled.
            tcs.TrySetCanceled();
        }

        private void TrackingSummaryLog()
        {
            Logger.Info("**********Tracking Summary**********");
            Logger.Info("Start Time: " + startTrackingTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
            Logger.Info("Stop Time: " + stopTrackingTime.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'"));
            Logger.Info("Interval: " + trackingInterval.ToString());
            Logger.Info("Location Posted on server: " + locationPostedOnServerCount.ToString());
            Logger.Info("Location Changed Events Occured: " + locationChangedEventOccuredCount.ToString());
            Logger.Info("Battery Level At Start: " + batteryLevelAtStartTracking.ToString() + "%");
            Logger.Info("Battery Level At Stop: " + batteryLevelAtStopTracking.ToString() + "%");
            // Consumption per hour is the level drop divided by the elapsed hours, e.g. 80% at
            // start and 74% at stop over 2 hours logs 3%.
            Logger.Info("Battery consumed per hour: " + ((batteryLevelAtStartTracking - batteryLevelAtStopTracking) / (stopTrackingTime - startTrackingTime).TotalHours).ToString() + "%");
            Logger.Info("************************************");
        }

        /// <summary>
        /// Every event updates the counter and lastPosition, even when nothing is sent, so
        /// StopTracking always has the newest position. The stop check runs before the interval
        /// check.
        /// </summary>
        private void HandlePositionChanged(object sender, PositionEventArgs e)
        {
            locationChangedEventOccuredCount += 1;
            lastPosition = e.Position;
            if (HasDurationElapsed())
            {
                Logger.Verbose("SendLocation: tracking finished. Will send this location update and stop.");
                StopTracking();
            }
            else if (HasTrackingIntervalElapsed())
            {
                SendPosition();
            }
        }

        private void HandlePositionError(object sender, PositionErrorEventArgs e)
        {
            Logger.Warn("No Available Location for Tracking");
        }

        /// <summary>
        /// Compares the delegate's stop time with DateTime.UtcNow, so a stop time passed in local
        /// time would shift the cut-off by the UTC offset.
        /// </summary>
        private bool HasDurationElapsed()
        {
            var output = false;
            var stopTime = scheduledStopTime() - DateTime.UtcNow;
            Logger.Verbose("Preparing to send location. Time left: " + stopTime);
            if (stopTime < TimeSpan.Zero)
            {
                output = true;
            }
            return output;
        }

        /// <summary>
        /// Strictly greater than the interval. With a 5-minute interval and a last send at 10:00,
        /// an event at 10:03 is skipped and one at 10:06 is sent.
        /// </summary>
        private bool HasTrackingIntervalElapsed()
        {
            var hasTrackingIntervalElapsed = false;
            if (DateTime.UtcNow - this.lastUpdate > this.trackingInterval)
            {
                hasTrackingIntervalElapsed = true;
            }
            return hasTrackingIntervalElapsed;
        }

        /// <summary>
        /// The early return leaves lastUpdate untouched, so the next event with a position is sent
        /// without waiting a full interval.
        /// </summary>
        private void SendPosition()
        {
            var position = this.lastPosition;
            if (position == null)
            {
                Logger.Verbose(new LoggerParams()
                    .WithMessage("Tracking - asked to update position but there is no position")
                    .WithParam("method", "SendPosition"));
                return;
            }

            // lastUpdate is set and written to device storage before the send action runs, so the
            // interval timer restarts even if that action fails.
            this.lastUpdate = DateTime.UtcNow;
            DiContainer.Default.Resolve<IDeviceUtils>().WriteValueInStorage("LastUpdateTime", lastUpdate.ToString());
            Logger.Verbose(new LoggerParams()
                .WithMessage("Tracking - updating position")
                .WithParam("method", "SendPosition")
                .WithParam("position", position.ToLogString()));

            this.updatePositionAction(lastPosition);
            this.locationPostedOnServerCount += 1;
        }

        private readonly GeolocatorWrapper geolocator;
        private readonly Action<Position> updatePositionAction;
        private readonly Action<Position> stopEvent;
        private readonly Func<DateTime> scheduledStopTime;
        private readonly TimeSpan trackingInterval;
        private readonly TimeSpan throttlingInterval;
        /// <summary>
        /// Never completed with a result; only StopTracking cancels it, ending StartTracking's
        /// await.
        /// </summary>
        private readonly TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
        private readonly CancellationTokenSource stopCts = new CancellationTokenSource();

        private DateTime lastUpdate;
        private Position lastPosition;

        private int locationChangedEventOccuredCount;
        private int locationPostedOnServerCount;

        private float batteryLevelAtStartTracking;
        private float batteryLevelAtStopTracking;

        private DateTime startTrackingTime = DateTime.MinValue;
        private DateTime stopTrackingTime = DateTime.MinValue;
        
    }
}
