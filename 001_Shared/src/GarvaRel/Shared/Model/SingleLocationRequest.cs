/*
 * Makes one geolocator lookup, started from the constructor, and exposes its outcome through
 * GetPositionAsync. A timeout, cancellation or error resolves to null instead of throwing. The
 * cancellation source is linked to the constructor token and is also cancelled by any token passed
 * to GetPositionAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Geolocator.Abstractions;
using Shared.Interface;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    ///     Single-shot alternative to <see cref="LocationRequest"/>.
    /// </summary>
    public class SingleLocationRequest
    {
        private readonly GeolocatorWrapper geolocator;
        private readonly CancellationTokenSource cancelSource;
        private readonly TaskCompletionSource<Position> getPositionSource = new TaskCompletionSource<Position>();
        
        public SingleLocationRequest(int desiredAccuracy, TimeSpan timeout, CancellationToken token = default(CancellationToken))
        {
            cancelSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            geolocator = new GeolocatorWrapper();

            var environment = DiContainer.Default.Resolve<IEnvironment>();
            // On iOS the accuracy is set before the lookup starts, on Android only after it has
            // started, and on other platform names not at all.
            if (environment.PlatformName().Equals("iOS"))
            {
                geolocator.DesiredAccuracy = desiredAccuracy;
            }
            // Not awaited: this async void method runs synchronously up to its first await, so the
            // lookup is already in flight when the Android branch runs.
            AcquirePosition(timeout, cancelSource.Token);

            if (environment.PlatformName().Equals("Android"))
            {
                geolocator.DesiredAccuracy = desiredAccuracy;
            }
            
        }

        private async void AcquirePosition(TimeSpan timeout, CancellationToken token = new CancellationToken())
        {
            try
            {
                Position position = await geolocator.GetPositionAsync(timeout, token);
                Logger.Verbose("SingleLocationRequest - position: " + position.ToLogString());
                getPositionSource.TrySetResult(position);
            }
            catch (GetPositionTimeoutException)
            {
                Logger.Verbose("SingleLocationRequest - Timeout on get position");
                getPositionSource.TrySetResult(null);
            }
            catch (OperationCanceledException)
            {
                Logger.Verbose("SingleLocationRequest - the request was canceled by the user");
                // Cancellation also yields null here, whereas LocationRequest leaves its tasks
                // cancelled when StartLooking sees cancellation.
                getPositionSource.TrySetResult(null);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get location: " + e.Message);
                getPositionSource.TrySetResult(null);
            }
        }

        public async Task<Position> GetPositionAsync(CancellationToken token = new CancellationToken())
        {
            // The await still ends only when AcquirePosition resolves the task, which after
            // cancellation is normally with null.
            using (token.Register(cancelSource.Cancel))
            {
                Position result = await getPositionSource.Task;
                return result;
            }
        }
    }
}
