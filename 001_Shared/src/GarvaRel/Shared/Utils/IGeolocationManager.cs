/*
 * Location access with three listening modes, normal, tracking and silent ping, each started with
 * a position-event handler and stopped by its own method. It also provides one-off position reads,
 * desired accuracy, permission and service checks, and a way to shut the service down.
 */
using Plugin.Geolocator.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Utils
{
    public interface IGeolocationManager
    {
        Boolean LocationServicesEnabled();
        void StartListening(Action<object, PositionEventArgs> handleUpdateLocationEventAction);
        void StartTrackingLocation(Action<object, PositionEventArgs> handleUpdateLocationEventAction);
        void StartSilentPingLocation(Action<object, PositionEventArgs> handleUpdateLocationEventAction);
        void StopListening();
        void StopSilentPing();
        void StopTracking();
        /// <summary>
        /// Takes both a timeout and a cancellation token, so a read can end by either one.
        /// </summary>
        Task<Position> GetCurrentLocation(TimeSpan timeOut, CancellationToken cancelToken);
        double DesiredAccuracy { get; set; }
        Task<bool> IsAppLevelLocationPermissionEnabledAsync();
        void StopLocationService();
    }
}
