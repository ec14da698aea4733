/*
 * Collects location fixes until one is accurate enough or a caller asks for the position, then
 * hands back the best fix kept so far. AcquireFirstPosition starts listening and awaits a
 * completion source. OnPosition keeps the best fix and completes that source through Finish once
 * accuracy suffices. GetFirstPosition forces Finish early, and Cancel or the token cancels the
 * source instead. AcquireSecondPosition makes a single timed request.
 */
using System;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using System.Threading;
using GarvaRel.Source.Utils;

namespace GarvaRel.Shared.Model
{
	public class OnDemandLocationRequest : LocationRequest
	{
		Position position;
		/// <summary>
		/// Completes at most once: whichever of Finish or Cancel runs first wins, since both use
		/// Try calls and any later call does nothing.
		/// </summary>
		readonly TaskCompletionSource<Position> positionCompletionSource = new TaskCompletionSource<Position>();
		readonly TimeSpan timeout;

		public OnDemandLocationRequest(int desiredAccuracy, TimeSpan timeout, CancellationToken token = default(CancellationToken)) : base(desiredAccuracy, token)
		{
			this.timeout = timeout;    
            StartLooking();
		}
		
		protected override async Task<Position> AcquireFirstPosition()
		{
            Geolocator.StartListening(OnPosition, LocationUpdateType.None);

            using (Token.Register(Cancel))
            {
                return await positionCompletionSource.Task;
            }
		}

		protected override async Task<Position> AcquireSecondPosition()
		{
			return await Geolocator.GetPositionAsync(timeout, Token);
        }

        public override void Cancel()
        {
            Geolocator.StopListening(LocationUpdateType.None);
            positionCompletionSource.TrySetCanceled();  

            base.Cancel();
        }

        void Finish()
		{
            Geolocator.StopListening(LocationUpdateType.None);
            // The result is null if no fix has been stored yet.
            positionCompletionSource.TrySetResult(position);
		}

		public override Task<Position> GetFirstPosition(CancellationToken token = default(CancellationToken))
		{
			Finish();

			Logger.Verbose("OnDemandLocationRequest - asked for location. Will stop acquiring. Location: " + position.ToLogString());

			return base.GetFirstPosition(token);
		}

		void OnPosition(object sender, PositionEventArgs e)
		{
			var current = e.Position;

			Logger.Verbose("OnDemandLocationRequest - got new location: " + current.ToLogString());

			if (current == null)
				return;

			// The first non-null fix is always taken; after that, a fix replaces the stored one
			// only if it is better and has not moved too far from it.
			if (position == null ||
			    (IsBetter(current, position) && !ChangedTooMuch(position, current)))
			{
				position = current;
                
				if (IsAccurateEnough(current))
				{
					Logger.Verbose("OnDemandLocationRequest - new location is accurate enough. Stop acquiring.");
					Finish();
				}
				else
					Logger.Verbose("OnDemandLocationRequest - new location is not accurate enough. Waiting for better location." + current.ToLogString());
			}
		}
		
		void OnPositionError(object sender, PositionErrorEventArgs e)
		{
			Logger.Info("Failed to get location: " + e.Error.ToString());
			Finish();
		}
	}
}
