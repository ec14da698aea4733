/*
 * Sends scheduled silent location pings. A geolocator listener feeds fixes to
 * HandlePositionChangedAsync, which checks the active schedule in LocationTrackingViewModel,
 * stores the fix and posts it through EventService once the interval has passed. A start method
 * must run first, because it creates the geolocator and sets activeOrganization, which the handler
 * reads. lastUpdate is shared by the interval check, the send and the reset methods.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using Plugin.Geolocator.Abstractions;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Source.Utils;
using System.Collections.Generic;

namespace GarvaRel.Shared.Model
{
	public class ScheduledLocationTrackingRequest
	{
        GeolocatorWrapper geolocator;
		Position lastPosition;
		/// <summary>
		/// DateTime.MinValue means no ping has been sent yet, so the next interval check passes at
		/// once.
		/// </summary>
		DateTime lastUpdate;
		TimeSpan silentPingInterval;
        EventService eventsService;
        Organization activeOrganization;
		bool isPositionSendingInPogress;

		public ScheduledLocationTrackingRequest()
		{
			lastUpdate = DateTime.MinValue;

			if (OrganizationConnection.Instance != null)
			{
				silentPingInterval = TimeSpan.Zero;
				eventsService = new EventService(OrganizationConnection.Instance.Server, OrganizationConnection.Instance.Configuration.IsUpdateLocationAllowed);
			}
		}
        public void ResetLastUpdateValue()
        {
            lastUpdate = GetScheduleLastUpdatedTime();
            Logger.Info("*****LocationTracking: schedule lastUpdated " + lastUpdate.ToString());
        }

		public void  StartSilentLocationUpdate()
		{
			Logger.Info("*****LocationTracking: Start Silent Location Update #####");

			if (OrganizationConnection.Instance == null)
				return;

			activeOrganization = OrganizationConnection.Instance.Configuration;
			eventsService = new EventService(OrganizationConnection.Instance.Server, true);
			geolocator = new GeolocatorWrapper
			{
				DesiredAccuracy = 1
			};
            geolocator.StartListening(HandlePositionChangedAsync, LocationUpdateType.SilentPing);
		}

        /// <summary>
        /// Finds the first schedule time later than lastUpdate and returns the entry before it. For
        /// example, with times 10:00, 10:15 and 10:30 and lastUpdate 10:20, the loop stops at 10:30
        /// and returns 10:15. If the very first time is already later, MinValue is returned. If no
        /// time is later, or the list is null, lastUpdate is returned unchanged.
        /// </summary>
        private DateTime GetScheduleLastUpdatedTime()
        {
            List<DateTime> trackingTimeList = LocationTrackingViewModel.Instance.LocationUpdateTimeList;

            if (trackingTimeList != null)
            {
                for (int i = 0; i < trackingTimeList.Count; i++)
                {
                    if (trackingTimeList[i] > lastUpdate)
                    {
                        int prevIndex = i - 1;

                        if (prevIndex >= 0)
                        {
                            return trackingTimeList[i - 1];
                        }
                        else
                        {
                            return DateTime.MinValue;
                        }
                    }
                }
            }

            return lastUpdate;
        }

		public void StartLocationTrackingFromBootCompleteAsync(Organization org)
		{
			Logger.Verbose("###BootCompleteReceiver StartSilentPingFromBootComplete ");

			activeOrganization = org;

			// Builds its own server from the given organization's URL and user instead of using
			// OrganizationConnection.
			var pssServer = new AuthorizedPssServer(activeOrganization.RemotePssUrl, activeOrganization.User);
			eventsService = new EventService(pssServer, true);

			geolocator = new GeolocatorWrapper
			{
				DesiredAccuracy = 1
			};
			
            geolocator.StartListening(HandlePositionChangedAsync, LocationUpdateType.SilentPing);
		}

		public void StopSilentLocationUpdate()
		{  
			Logger.Info("*****LocationTracking: Stop Silent Location Update #####");

			if (geolocator != null)
			{
				Logger.Verbose("### Called Stopped Listening ###");
                geolocator.StopListening(LocationUpdateType.SilentPing);
			}
					
			// Clearing lastUpdate lets the first fix after a restart send immediately.
			lastUpdate = DateTime.MinValue;
		}

        async void HandlePositionChangedAsync(object sender, PositionEventArgs e)
		{
			Logger.Verbose("##### Handle location change #####");

            // Only one branch runs per fix. The schedule must be STARTED and no send may be in
            // flight; then the end check, the user-stopped check and the interval check are tried
            // in that order.
            if (LocationTrackingViewModel.Instance.GetActiveScheduleRunningState() == ScheduleRunningState.STARTED && !isPositionSendingInPogress)
            {
                if (HasDurationElapsed())
                {
                    // This send uses the fix stored by an earlier event, because lastPosition is
                    // only updated in the tracking branch below.
                    Logger.Info("*****LocationTracking: location tracking finished. Will send this location update and show dialog.");
                    // Send the position before duration finish, so that user needs not to wait for the web API response.
                    await SendPositionAsync();
                    await LocationTrackingViewModel.Instance.ResumeOrStopLocationUpdateAsync();
                }
                else if (!activeOrganization.UserStartedLocationTracking)
                {
                    StopSilentLocationUpdate();
                }
                else
                {
                    lastPosition = e.Position;
                    // check if position update should be sent
                    if (HasTrackingIntervalElapsed())
                    {
                        await SendPositionAsync();
                    }
                }
            }
            else if (LocationTrackingViewModel.Instance.GetActiveScheduleRunningState() != ScheduleRunningState.STARTED)
            {
                Logger.Verbose("*****LocationTracking: Schedule is not in STARTED state. Do not position change");
            }
            else if(isPositionSendingInPogress)
            {
                Logger.Verbose("*****LocationTracking: Position sending is in progress.");
            }
		}
        void HandlePositionError(object sender, PositionErrorEventArgs e)
		{
            Logger.Warn("No Available Location for Silent Ping");
		}

		// time in minute
        bool HasTrackingIntervalElapsed()
		{
            bool sendUpdateTime = false;

            // The interval is re-read on every check, so a changed setting applies at the next
            // fix. For example, with a 5-minute interval and lastUpdate 10:00, the check passes at
            // 10:05:01 but not at exactly 10:05, since the difference must be strictly greater.
            silentPingInterval = TimeSpan.FromMinutes(LocationTrackingViewModel.Instance.LocationTrackingIntervalInMinutes);

			if (DateTime.UtcNow - lastUpdate > silentPingInterval)
            {
				sendUpdateTime = true;
            }

            return sendUpdateTime;
		}

		bool HasDurationElapsed()
		{
            bool durationElapsed = false;
            DateTime activeScheduleEndDateTime = LocationTrackingViewModel.Instance.GetActiveScheduleEndDateTime();

            Logger.Verbose(string.Format("*****LocationTracking: Schedule End Time: {0}, Current Time in UTC: {1}", activeScheduleEndDateTime.ToString(), DateTime.UtcNow));
            TimeSpan timeLeftFromSchedule = activeScheduleEndDateTime - DateTime.UtcNow;
            Logger.Verbose(string.Format("*****LocationTracking: Preparing to send location tracking after every {0} min. Time left:{1} ", LocationTrackingViewModel.Instance.LocationTrackingIntervalInMinutes, timeLeftFromSchedule));

            // Zero time left counts as finished, so a fix arriving exactly at the end time
            // triggers the final send.
            if (timeLeftFromSchedule <= TimeSpan.Zero)
            {
                durationElapsed = true;
            }
            return durationElapsed;
		}

		async Task SendPositionAsync()
		{
			Logger.Verbose("*****LocationTracking: SendPosition ");

			try
			{
                // Set before the first await, so fixes that arrive during the post skip sending;
                // the finally block clears it on every exit, including the early return.
                isPositionSendingInPogress = true;

				var position = lastPosition;
				
				if (position == null)
				{
					Logger.Verbose(new LoggerParams()
								   .WithMessage("Silent Ping - asked to update position but there is no position")
								   .WithParam("method", "SendPosition"));

					return;
				}

				// lastUpdate moves before the post, so a failed post still waits a full interval
				// before the next try; the same time is saved to storage as text and sent as the
				// event time.
				lastUpdate = DateTime.UtcNow;
				DiContainer.Default.Resolve<IDeviceUtils>().WriteValueInStorage("SilentPingLastUpdateTime", lastUpdate.ToString());

				Logger.Verbose(new LoggerParams()
							   .WithMessage("Silent Ping - updating position")
							   .WithParam("method", "SendPosition")
							   .WithParam("position", position.ToLogString()));

				await eventsService.PostTrackingEventAsync(position, lastUpdate);

				Logger.Info("*****LocationTracking: Silent Ping Sent");
			}
			catch (Exception e)
			{
				// Failures are only logged, so later fixes are still handled.
				ErrorHandler.LoggingErrorHandler.Handle(e, Error.PssPostUserTrackingFail);
			}
			finally
			{
				isPositionSendingInPogress = false;
			}
		}
	}
}
