// Stands in for the phone's location services: the app projects' IGeolocationManager and Plugin.Geolocator's IGeolocator (CrossGeolocator.Current).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Stubs.Platform
{
    // One device, so its state is static. Every listener gets the device's position when it starts listening, whenever
    // the run sets a new one and every UpdateInterval in between; each fix carries the time it was delivered.
    public class StandInGeolocator : IGeolocationManager, IGeolocator
    {
        private enum Mode { Listening, Tracking, SilentPing }

        private static readonly object sync = new object();
        private static readonly Dictionary<Mode, Listener> listeners = new Dictionary<Mode, Listener>();
        private static readonly List<TaskCompletionSource<Position>> waiters = new List<TaskCompletionSource<Position>>();
        private static Position currentPosition;

        // Where the device is (Latitude, Longitude, Accuracy in metres, ...); null: no fix yet.
        public static Position CurrentPosition
        {
            get { lock (sync) { return currentPosition; } }
            set
            {
                List<TaskCompletionSource<Position>> waiting;
                List<Listener> listening;
                lock (sync)
                {
                    currentPosition = value;
                    waiting = new List<TaskCompletionSource<Position>>(waiters);
                    listening = new List<Listener>(listeners.Values);
                }
                if (value != null && IsAvailable)
                {
                    waiting.ForEach(w => w.TrySetResult(Fix(value)));
                    listening.ForEach(l => ThreadPool.QueueUserWorkItem(_ => l.Deliver()));
                }
            }
        }

        // Location services switched on in the device settings.
        public static bool LocationServicesOn { get; set; } = true;

        // The user allowed this app to use the location.
        public static bool AppLocationPermission { get; set; } = true;

        // How often the OS repeats the position to listeners while the device stays put.
        public static TimeSpan UpdateInterval { get; set; } = TimeSpan.FromSeconds(1);

        private static bool IsAvailable => LocationServicesOn && AppLocationPermission;

        public double DesiredAccuracy { get; set; } = 100;

        public bool IsGeolocationEnabled => LocationServicesOn;

        public bool LocationServicesEnabled() => LocationServicesOn;

        public Task<bool> IsAppLevelLocationPermissionEnabledAsync() => Task.FromResult(AppLocationPermission);

        public void StartListening(Action<object, PositionEventArgs> handleUpdateLocationEventAction) => Start(Mode.Listening, handleUpdateLocationEventAction);

        public void StartTrackingLocation(Action<object, PositionEventArgs> handleUpdateLocationEventAction) => Start(Mode.Tracking, handleUpdateLocationEventAction);

        public void StartSilentPingLocation(Action<object, PositionEventArgs> handleUpdateLocationEventAction) => Start(Mode.SilentPing, handleUpdateLocationEventAction);

        public void StopListening() => Stop(Mode.Listening);

        public void StopTracking() => Stop(Mode.Tracking);

        public void StopSilentPing() => Stop(Mode.SilentPing);

        public void StopLocationService()
        {
            Stop(Mode.Listening);
            Stop(Mode.Tracking);
            Stop(Mode.SilentPing);
        }

        /// <summary>
        /// includeHeading is ignored, and Fix copies only the timestamp, coordinates, altitude and
        /// accuracies. Heading and Speed stay unset, unlike Plugin.Geolocator, whose
        /// GetPositionAsync can fill Heading when asked.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            return GetCurrentLocation(timeout ?? Timeout.InfiniteTimeSpan, token ?? CancellationToken.None);
        }

        // The next fix: at once when the device has one, else when the run sets one; GetPositionTimeoutException after timeOut.
        public async Task<Position> GetCurrentLocation(TimeSpan timeOut, CancellationToken cancelToken)
        {
            if (!IsAvailable)
            {
                throw new InvalidOperationException("Location services are off or not permitted for the app.");
            }
            var waiter = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (sync)
            {
                if (currentPosition != null)
                {
                    return Fix(currentPosition);
                }
                waiters.Add(waiter);
            }
            try
            {
                using (cancelToken.Register(() => waiter.TrySetCanceled(cancelToken)))
                using (new Timer(_ => waiter.TrySetException(new GetPositionTimeoutException("No position within " + timeOut)), null, Clamp(timeOut), Timeout.InfiniteTimeSpan))
                {
                    return await waiter.Task;
                }
            }
            finally
            {
                lock (sync)
                {
                    waiters.Remove(waiter);
                }
            }
        }

        private void Start(Mode mode, Action<object, PositionEventArgs> handler)
        {
            var listener = new Listener(this, handler);
            Listener previous;
            lock (sync)
            {
                listeners.TryGetValue(mode, out previous);
                listeners[mode] = listener;
            }
            previous?.Dispose();
            listener.Start(UpdateInterval);
        }

        private static void Stop(Mode mode)
        {
            Listener listener;
            lock (sync)
            {
                if (!listeners.TryGetValue(mode, out listener))
                {
                    return;
                }
                listeners.Remove(mode);
            }
            listener.Dispose();
        }

        private static Position Fix(Position position)
        {
            return new Position
            {
                Timestamp = DateTimeOffset.UtcNow,
                Latitude = position.Latitude,
                Longitude = position.Longitude,
                Altitude = position.Altitude,
                Accuracy = position.Accuracy,
                AltitudeAccuracy = position.AltitudeAccuracy
            };
        }

        private static TimeSpan Clamp(TimeSpan timeSpan)
        {
            if (timeSpan < TimeSpan.Zero || timeSpan.TotalMilliseconds > uint.MaxValue - 1)
            {
                return Timeout.InfiniteTimeSpan;
            }
            return timeSpan;
        }

        private class Listener : IDisposable
        {
            private readonly object sender;
            private readonly Action<object, PositionEventArgs> handler;
            private Timer timer;
            private volatile bool stopped;

            public Listener(object sender, Action<object, PositionEventArgs> handler)
            {
                this.sender = sender;
                this.handler = handler;
            }

            public void Start(TimeSpan interval)
            {
                if (stopped)
                {
                    return;
                }
                timer = new Timer(_ => Deliver(), null, TimeSpan.Zero, interval > TimeSpan.Zero ? Clamp(interval) : Timeout.InfiniteTimeSpan);
            }

            public void Deliver()
            {
                var position = CurrentPosition;
                if (stopped || position == null || !IsAvailable)
                {
                    return;
                }
                try
                {
                    handler(sender, new PositionEventArgs(Fix(position)));
                }
                catch (Exception e)
                {
                    GarvaRel.Shared.Logger.Error("Location listener failed", e);
                }
            }

            public void Dispose()
            {
                stopped = true;
                timer?.Dispose();
            }
        }
    }
}
