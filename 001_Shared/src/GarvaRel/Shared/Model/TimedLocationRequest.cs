using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     Performs two location updates: first - quick with the timeout <see cref="firstTimeout" /> and second - long
    ///     <see cref="secondTimeout" /> for an upgrade. Upgrade is only performed if the first update is not accurate enough
    ///     and new update is better.
    ///     Do not dispose this object - it will wait for the second update
    /// </summary>
    /// <remarks>
    ///     Only works with continuous location requests. Take care in choosing timeouts:
    ///     If timeout is too long and device is moving quickly - then currently acquired update will fail
    ///     distance and accuracy checks and will not be upgraded.
    ///     If timeout is too short the GPS sensor will not have a reasonable amount of time to acquire the update.
    ///     How to use: create an instance of the class, wait for the sensor GPS to acquire first position and upgrade (if
    ///     necessary) with GetFirstPosition and GetSecondPosition.
    /// </remarks>
    public class TimedLocationRequest : LocationRequest
    {
        private readonly TimeSpan firstTimeout;
        private readonly TimeSpan secondTimeout;

        public TimedLocationRequest(int desiredAccuracy, TimeSpan firstTimeout, TimeSpan secondTimeout, CancellationToken token = new CancellationToken()) : base(desiredAccuracy, token)
        {
            this.firstTimeout = firstTimeout;
            this.secondTimeout = secondTimeout;
            // Started only after both timeouts are assigned, since the Acquire methods read them.
            StartLooking();
        }

        /// <summary>
        /// Quick first fix, limited by firstTimeout and cancelled through the request's token.
        /// </summary>
        protected override Task<Position> AcquireFirstPosition() => Geolocator.GetPositionAsync(firstTimeout, Token);

        /// <summary>
        /// Runs only when the first fix is not accurate enough. Its result is kept only if it lies
        /// within half the first fix's accuracy and is strictly more accurate. With first accuracy
        /// 100, a fix of 40 at 30 away is kept, at 60 away it is dropped.
        /// </summary>
        protected override Task<Position> AcquireSecondPosition() => Geolocator.GetPositionAsync(secondTimeout, Token);
    }
}
