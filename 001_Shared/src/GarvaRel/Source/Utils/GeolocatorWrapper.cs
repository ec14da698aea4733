/*
 * Forwards location calls to an IGeolocationManager resolved from the DI container at
 * construction. Position requests, status checks and accuracy pass straight through; starting and
 * stopping updates choose one of three manager methods by LocationUpdateType, under one lock so a
 * start and a stop cannot run at the same time.
 */
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Source.Utils
{
    public class GeolocatorWrapper
    {
        private readonly IGeolocationManager geolocator;
        private readonly object geolocatorLocker = new object();

        public GeolocatorWrapper()
        {
            geolocator = DiContainer.Default.Resolve<IGeolocationManager>();
        }
        public async Task<Position> GetPositionAsync(TimeSpan timeOut, CancellationToken cancelToken = default(CancellationToken))
        {
            // The timeout and token go to the manager unchanged; no timeout handling is added
            // here.
            return await geolocator.GetCurrentLocation(timeOut, cancelToken);
        }

        public bool IsGeolocationEnabled => geolocator.LocationServicesEnabled();

        /// <summary>
        /// Each read calls the manager again and returns a new task.
        /// </summary>
        public Task<bool> IsAppLevelLocationPermissionEnabledAsync => geolocator.IsAppLevelLocationPermissionEnabledAsync();

        public double DesiredAccuracy
        {
            get => geolocator.DesiredAccuracy;
            set => geolocator.DesiredAccuracy = value;
        }

        public void StopLocationService() => geolocator.StopLocationService();

        /// <summary>
        /// None starts tracking, SilentPing starts silent pings and any other value starts plain
        /// listening.
        /// </summary>
        public void StartListening(Action<object, PositionEventArgs> handleUpdateLocationEventAction, GarvaRel.Shared.Utils.LocationUpdateType locationUpdateType = GarvaRel.Shared.Utils.LocationUpdateType.None)
        {
            lock (geolocatorLocker)
            {
                if (locationUpdateType == GarvaRel.Shared.Utils.LocationUpdateType.None)
                {
                    geolocator.StartTrackingLocation(handleUpdateLocationEventAction);
                }
                else if (locationUpdateType == GarvaRel.Shared.Utils.LocationUpdateType.SilentPing)
                {
                    geolocator.StartSilentPingLocation(handleUpdateLocationEventAction);
                }
                else
                {
                    geolocator.StartListening(handleUpdateLocationEventAction);
                }
            }
        }

        /// <summary>
        /// Pass the same type used to start: None stops tracking, SilentPing stops silent pings,
        /// any other value stops listening.
        /// </summary>
        public void StopListening(GarvaRel.Shared.Utils.LocationUpdateType locationUpdateType = GarvaRel.Shared.Utils.LocationUpdateType.None)
        {
            lock (geolocatorLocker)
            {
                if (geolocator != null)
                {
                    if (locationUpdateType == GarvaRel.Shared.Utils.LocationUpdateType.SilentPing)
                    {
                        geolocator.StopSilentPing();
                    }
                    else if (locationUpdateType == GarvaRel.Shared.Utils.LocationUpdateType.None)
                    {
                        geolocator.StopTracking();
                    }
                    else
                    {
                        geolocator.StopListening();
                    }
                }
            }
        }
    }
}
