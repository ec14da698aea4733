/*
 * LocationRequest with a single timed lookup. The upgrade stage always gets null, so the second
 * position is never an upgrade.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Model
{
    public class LegacyLocationRequest : LocationRequest
    {
        private readonly TimeSpan timeout;

        public LegacyLocationRequest(int desiredAccuracy, TimeSpan timeout, CancellationToken token = new CancellationToken()) : base(desiredAccuracy, token)
        {
            this.timeout = timeout;
            // Started only after timeout is stored, because StartLooking calls
            // AcquireFirstPosition synchronously.
            StartLooking();
        }

        protected override Task<Position> AcquireFirstPosition() => Geolocator.GetPositionAsync(timeout, Token);

        protected override Task<Position> AcquireSecondPosition() => Task.FromResult((Position) null);
    }
}
