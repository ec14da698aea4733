/*
 * Runs a two-stage device position lookup through StartLooking, which the shown subclasses call at
 * the end of their constructors. The fix from AcquireFirstPosition completes the first task. If
 * that fix is null or less accurate than desiredAccuracy, AcquireSecondPosition runs. Its fix
 * completes the second task only when it is more accurate and lies within half the first fix's
 * accuracy; otherwise the second task gets null. GetFirstPosition and GetSecondPosition await
 * these tasks, and their tokens, like Cancel, cancel the one linked source that the acquire calls
 * use.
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
    /// Tries to get device's location using sensors. Do not dispose this object - it will wait for the second update
    /// </summary>
    /// <remarks>
    ///     Only works with continuous location requests.
    /// </remarks>
    public abstract class LocationRequest : ILocationRequest
    {
        private readonly int desiredAccuracy;
        /// <summary>
        /// Linked to the constructor token and exposed to the acquire calls as Token, so one
        /// cancellation stops both stages.
        /// </summary>
        private readonly CancellationTokenSource masterCancellation;
        private readonly GeolocatorWrapper geolocator;
        private readonly IDistanceCalculator calculator;
        
        protected abstract Task<Position> AcquireSecondPosition();
        protected abstract Task<Position> AcquireFirstPosition();
        
        protected GeolocatorWrapper Geolocator => geolocator;

        protected CancellationToken Token => masterCancellation.Token;

        protected int DesiredAccuracy => desiredAccuracy;

        /// <summary>
        /// StartLooking completes each of these through TrySet calls, so only the first completion
        /// counts and a later cancel leaves an existing result in place.
        /// </summary>
        private readonly TaskCompletionSource<Position> firstLocation = new TaskCompletionSource<Position>();
        private readonly TaskCompletionSource<Position> secondLocation = new TaskCompletionSource<Position>();

        protected LocationRequest(int desiredAccuracy, CancellationToken token = new CancellationToken())
        {
            this.desiredAccuracy = desiredAccuracy;
            masterCancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
            geolocator = new GeolocatorWrapper();
            calculator = DiContainer.Default.Resolve<IDistanceCalculator>();
            geolocator.DesiredAccuracy = desiredAccuracy;
        }

        /// <summary>
        /// Accuracy is a radius, so smaller is better: with desiredAccuracy 20, fixes of 15 or 20
        /// pass, 25 fails, and a null fix never passes.
        /// </summary>
        protected bool IsAccurateEnough(Position position) => position != null && position.Accuracy <= desiredAccuracy;

        protected bool IsBetter(Position nextPosition, Position position) => nextPosition.Accuracy < position.Accuracy;

        protected bool ChangedTooMuch(Position position, Position nextPosition)
        {
            // Example: a first accuracy of 50 gives a limit of 25. A next fix 20 away still counts
            // as the same spot, and one 30 away counts as moved.
            double precision = position.Accuracy / 2;
            double distanceChanged = calculator.Distance(position, nextPosition);
            return distanceChanged > precision;
        }

        private bool ShouldUpdateSecondPosition(Position position, Position nextPosition)
        {
            if (nextPosition == null)
            {
                return false;
            }

            // With no first fix, any non-null second fix is taken as the upgrade.
            if (position == null)
            {
                return true;
            }

            return !ChangedTooMuch(position, nextPosition) && IsBetter(nextPosition, position);
        }

        private async Task UpgradePosition(Position position)
        {
            Position nextPosition = await ProtectedAcquirePosition(AcquireSecondPosition);
            // nextPosition is null when acquisition timed out, was cancelled or failed, and
            // ShouldUpdateSecondPosition then declines the upgrade.
            Logger.Verbose("LocationRequest - upgrade location acquired new location: " + nextPosition.ToLogString());
            if (ShouldUpdateSecondPosition(position, nextPosition))
            {
                Logger.Verbose("LocationRequest - location upgraded");
                secondLocation.TrySetResult(nextPosition);
            }
            else
            {
                Logger.Verbose("LocationRequest - new location is not better or device moved. Location will not be upgraded");
                secondLocation.TrySetResult(null);
            }
        }

        /// <summary>
        /// This method is async void, so exceptions cannot reach the caller; every outcome is
        /// recorded in the two completion sources instead. The call runs synchronously up to its
        /// first await.
        /// </summary>
        protected async void StartLooking()
        {
            try
            {
                Position position = await ProtectedAcquirePosition(AcquireFirstPosition);
                Logger.Verbose("LocationRequest - finished acquiring first location: " + position.ToLogString());
                firstLocation.TrySetResult(position);

                if (IsAccurateEnough(position))
                {
                    Logger.Verbose("LocationRequest - first location is accurate enough, will not try to upgrade");
                    secondLocation.TrySetResult(null);
                    return;
                }
                Logger.Verbose("LocationRequest - trying to upgrade location");
                await UpgradePosition(position);
            }
            catch (OperationCanceledException)
            {
                // Both tasks end cancelled unless already completed, so awaiting GetFirstPosition
                // or GetSecondPosition then throws OperationCanceledException.
                firstLocation.TrySetCanceled();
                secondLocation.TrySetCanceled();
            }
            catch (Exception e)
            {
                Logger.Info("Failed to get location: " + e.Message);
                firstLocation.TrySetResult(null);
                secondLocation.TrySetResult(null);
            }

        }

        public virtual async Task<Position> GetFirstPosition(CancellationToken token = new CancellationToken())
        {
            // The token cancels the shared source for every waiter, not just this call. The await
            // itself still ends only when StartLooking completes the task, and the registration is
            // removed once the await finishes.
            using (token.Register(masterCancellation.Cancel))
            {
                Position result = await firstLocation.Task;
                return result;
            }
        }

        public virtual async Task<Position> GetSecondPosition(CancellationToken token = new CancellationToken())
        {
            using (token.Register(masterCancellation.Cancel))
            {
                Position result = await secondLocation.Task;
                return result;
            }
        }

        protected async Task<Position> ProtectedAcquirePosition(Func<Task<Position>> getLocationCallback)
        {
            try
            {
                Position result = await getLocationCallback().ConfigureAwait(false);
                return result;
            }
            catch (GetPositionTimeoutException)
            {
                Logger.Verbose("LocationRequest - Timeout on get position");
                return null;
            }
            catch (OperationCanceledException)
            {
                Logger.Verbose("LocationRequest - Canceled");
                return null;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to acquire location: " + e.Message);
                return null;
            }
        }

        public virtual void Cancel()
        {
            Logger.Verbose("LocationRequest - cancel requested");
            masterCancellation.Cancel();
        }
    }
}
