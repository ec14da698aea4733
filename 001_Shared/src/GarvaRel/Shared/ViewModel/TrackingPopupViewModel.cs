/*
 * Backs the track-me popup: the user picks a tracking length from a preset list of minutes,
 * trimmed by the server's tracking interval, and starts or stops tracking through the
 * organization's active tracking event. The selection is kept as a duration in minutes and exposed
 * as the nearest preset index. While tracking, changing the index reschedules the active event's
 * finish time. Between OnAppear and OnDissapear the view model listens for event updates and moves
 * the selection to the remaining tracking time. OnDurationChanged must be assigned before
 * SelectedDuration is set, because the setter invokes it without a null check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Res;
using GarvaRel.Shared.Interface;
using GarvaRel.Source.Utils;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class TrackingPopupViewModel : ViewModel
    {
        /// <summary>
        /// The last entry, int.MaxValue, equals InfiniteDuration and is always kept, so the trimmed
        /// list is never empty.
        /// </summary>
        readonly static int[] DefaultDurations = new[] { 5, 10, 15, 20, 25, 30, 45, 60, 90, 120, 180, 240, 300, 360, 420, 480, 540, 600, 660, 720, int.MaxValue};
        const int InfiniteDuration = int.MaxValue;

        //Minimial Index Duration is the index of the first duration not smaller than the larger of the tracking
        //interval value from the server and the first element in the duration array.
        public int MinIndexDuration { get; private set; }

        void InitializeDurationArry()
        {
            // Example: a 600-second interval gives max(10, 5) = 10 minutes, FindIndex returns 1,
            // and durations becomes 10 through int.MaxValue; a 60-second interval gives 5, index
            // 0, and the full list. Since int.MaxValue meets any threshold, FindIndex never
            // returns -1.
            var MinIndexDurationinMins = Math.Max((int)TimeSpan.FromSeconds(OrganizationConnection.Instance.Configuration.TrackingInterval).TotalMinutes, DefaultDurations.First());
            MinIndexDuration = Array.FindIndex(DefaultDurations, d => d >= MinIndexDurationinMins);

            durations = new int[DefaultDurations.Count() - MinIndexDuration];

            //Creating new array depends on minimial value and MinIndexDuration
            Array.Copy(DefaultDurations,MinIndexDuration,durations,0, DefaultDurations.Count() - MinIndexDuration);
        }

        /// <summary>
        /// Highest valid index into durations, not its length.
        /// </summary>
        public int DurationCount => durations.Length - 1;

        int[] durations;

        int selectedDuration;

        bool lastOneMinute;

        public int SelectedDuration
        {
            get
            {
                return selectedDuration;
            }
            set
            {
				Logger.Verbose("Tracking Popup - Selected duration changed. Will refresh UI. New duration = " + value);

                selectedDuration = value;

                // Throws NullReferenceException if OnDurationChanged has not been assigned.
                OnDurationChanged.Invoke();
            }
        }

        public TrackingPopupViewModel()
        {
            InitializeDurationArry();
            var trackingDuration = GetCurrentTrackingDuration();
            // With no active event, GetCurrentTrackingDuration returns the still-zero
            // SelectedDuration, so the selection starts at the shortest allowed duration; the
            // field is set directly, so OnDurationChanged does not fire here.
            selectedDuration = (trackingDuration == 0) ? durations[0] : trackingDuration;
        }

        public Action OnDurationChanged { get; set; }
        public Action DismissPopup { get; set; }


        public int SelectedDurationIndex
        {
            get
            {
                // Remaining times rarely equal a preset, so the selection is snapped to the
                // nearest entry before its index is looked up.
                var min = GetNearestDuration(SelectedDuration);
                return Array.IndexOf(durations, min);
            }
            set
            {
                // Skipping an unchanged index avoids resending the tracking event. The value must
                // lie between 0 and DurationCount, or the array access throws.
                if (SelectedDurationIndex == value)
                {
                    Logger.Verbose("Tracking Popup - Skipping SelecetedDurationIndex setter because the value did not change");
                    return;
                }
                
                var duration = durations[value];

                SelectedDuration = duration;

                if (IsTracking)
                {
                    UpdateTrackingEvent();
                }
            }
        }
        async void UpdateTrackingEvent()
        {
            TrackingEvent trackingEvent = OrganizationConnection.Instance.Events.ActiveTrackingEvent;
            // DateTime.MaxValue marks an open-ended event; GetCurrentTrackingDuration and the
            // details screen test for exactly this value.
            if (selectedDuration == InfiniteDuration)
            {
                trackingEvent.ScheduledFinishTime = DateTime.MaxValue;
            }
            else
            {
                trackingEvent.ScheduledFinishTime = DateTime.UtcNow.AddMinutes(TimeSpan.FromMinutes(SelectedDuration).TotalMinutes);
            }

            // The changed event is submitted again through AddEvent.
            await OrganizationConnection.Instance.Events.AddEvent(trackingEvent);

			Logger.Info("TrackMe event updated");
        }

        public string SelectedDurationTitle
        {
            get
            {
                return MinutesToString(selectedDuration);
            }
        }

        /// <summary>
        /// Examples: 0 or 1 gives one minute, 45 gives 45 minutes, 120 gives 2 hours, and 90 gives
        /// 1 hour 30 minutes; the plural hour label needs at least two whole hours.
        /// </summary>
        public string DurationInString(int minutes)
        {
            var hour_string = minutes / 60 > 1 ? Res.strings.hours : Res.strings.hour;
            if (minutes < 60)
            {
                if (minutes < 2)
                {
                    return $"{1} {Res.strings.minute}";
                }
                else
                {
                    return $"{minutes.ToLocalizedNumber()} {Res.strings.minutes}";
                }
            }
            else if (minutes % 60 == 0)
            {
                return $"{(minutes / 60).ToLocalizedNumber()} {hour_string}";
            }
            else
            {
                return $"{(minutes / 60).ToLocalizedNumber()} {hour_string} {(minutes % 60).ToLocalizedNumber()} {Res.strings.minutes}";
            }
        }

        static string MinutesToString(int minutes)
        {
            // Anything past 720 minutes, which among the presets is only int.MaxValue, is shown as
            // indefinite.
            if (minutes > 720)
            {
                return Res.strings.indefinite;
            }
            else
            {
                var hour_string = (minutes / 60) > 1 ? Res.strings.hours : Res.strings.hour;
                if (minutes < 60)
                {
                    // - For 1 minute.
                    if (minutes < 2)
                    {
                        return string.Format(Res.strings.track_me_for_one_minute);
                    }
                    else
                    {
                        return string.Format(Res.strings.track_me_for_number_of_minutes, minutes.ToLocalizedNumber());
                    }
                }
                else if (minutes % 60 == 0)
                {
                    return $"{Res.strings.track_for} {(minutes / 60).ToLocalizedNumber()} {hour_string}";
                }
                else
                {
                    return $"{Res.strings.track_for} {(minutes / 60).ToLocalizedNumber()} {hour_string} {(minutes % 60).ToLocalizedNumber()} {Res.strings.minutes}";
                }

                    
            }
        }

        async Task TryStartTracking()
        {
            var geoLocator = new GeolocatorWrapper();
            // With location off, the popup stays open and only a dialog is shown; iOS uses the
            // variant with a cancel label.
            if (geoLocator.IsGeolocationEnabled)
            {
                StartTracking();
                DismissPopup?.Invoke();
            }
            else
            {
                var env = DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>();
                if (env.PlatformName().Equals("iOS"))
                {
                    await ShowLocationServicesDisabledDialog(Res.strings.cancel);
                }
                else
                {
                    await ShowLocationServicesDisabledDialogAsync();
                }
            }
        }

        static void StopTracking()
        {
            // Does nothing when no tracking event is active.
            TrackingEvent trackingEvent = OrganizationConnection.Instance.Events.ActiveTrackingEvent;
            
            trackingEvent?.TokenSource.Cancel();
        }

        void StopTrackingAndDismiss(TrackingEvent trackingEvent)
        {
            // Tracking is ended by cancelling the event's TokenSource; no updated event is sent.
            trackingEvent.TokenSource.Cancel();

			Logger.Info("TrackMe event stopped");

            DismissPopup?.Invoke();
        }

        public async void ToggleTracking()
        {
            var activeTrackingEvent = OrganizationConnection.Instance.Events.ActiveTrackingEvent;
            if (activeTrackingEvent == null)
            {
                // The analytics event is sent before the location check, so it is recorded even
                // when tracking does not start.
                DiContainer.Default.Resolve<IAppCenter>().SendAnalyticsEvent("Tracking_Started");
                await TryStartTracking();
            }
            else
            {
                StopTrackingAndDismiss(activeTrackingEvent);
            }
        }

        public bool IsTracking => OrganizationConnection.Instance.IsTracking;

        public string TrackingStateTitle
        {
            get
            {
                if (OrganizationConnection.Instance.IsTracking)
                {
                    return Res.strings.stop_tracking;
                }
                else
                {
                    return Res.strings.start_tracking;
                }
            }
        }

        async void StartTracking()
        {
            try
            {
                var tracking = new Tracking(OrganizationConnection.Instance);
                
                // InfiniteDuration is passed to Tracking as TimeSpan.Zero; every other choice
                // becomes that many minutes.
                var trackingTimeSpan = (SelectedDuration == InfiniteDuration) ? TimeSpan.Zero : TimeSpan.FromMinutes(SelectedDuration);

                await tracking.StartTracking(trackingTimeSpan);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Info("TrackingPopupViewModel.StartTracking - caught exception " + ex.Message);
            }
            catch (Exception e)
            {
                ErrorHandler.Handle(e);
            }
        }

        public void OnAppear()
        {
            // Rebuilds the list from the current configuration and resets the selection when not
            // tracking; each call must be paired with OnDissapear, or the handler is subscribed
            // twice.
            InitializeDurationArry();
            RefreshDuration();
            OrganizationConnection.Instance.Events.OnUpdateHandler += OnTrackingChanged;
        }

        public void OnDissapear()
        {
            OrganizationConnection.Instance.Events.OnUpdateHandler -= OnTrackingChanged;
        }

        int GetCurrentTrackingDuration()
        {
            var trackingEvent = OrganizationConnection.Instance.Events.ActiveTrackingEvent;
            // With no active event the current selection is kept. The exception is right after a
            // reading of one minute: then the selection falls back to the shortest duration,
            // unless IsTracking still reports tracking.
            if (trackingEvent == null)
            {
                // The tracking was removed by the server, set the clcked duration to the last
                // event that was clicked
                if (lastOneMinute)
                {
                    RefreshDuration();
                    lastOneMinute = false;
                }
                return SelectedDuration;
            }

            if (trackingEvent.ScheduledFinishTime == DateTime.MaxValue)
            {
                return durations.Last();
            }

            // Rounded up, so 4 minutes 10 seconds left gives 5; exactly one remaining minute sets
            // lastOneMinute for the reset above.
            var remainingMinutes = (int)Math.Ceiling(trackingEvent.GetTimeLeft().TotalMinutes);
            if (remainingMinutes == 1)
            {
                lastOneMinute = true;
                return remainingMinutes;
            }
            lastOneMinute = false;
            return remainingMinutes;
        }

        void OnTrackingChanged()
        {
            var remainingTime = GetCurrentTrackingDuration();
            Logger.Verbose($"Tracking Popup - OnTrackingChanged. New value = {remainingTime}");
            // Assigning through the property logs the value and fires OnDurationChanged.
            SelectedDuration = remainingTime;
        }

        int GetNearestDuration(int remainingTime)
        {
            var minDifference = InfiniteDuration;
            var minDuration = 5;
            foreach (var d in durations)
            {
                // Only a strictly smaller difference replaces the best match, so ties go to the
                // earlier, shorter preset: 75 remaining picks 60 over 90, and 12 picks 10.
                var diff = Math.Abs(remainingTime - d);
                if (diff < minDifference)
                {
                    minDifference = diff;
                    minDuration = d;
                }
            }

            return minDuration;
        }
        
        void RefreshDuration()
        {
            if(!IsTracking)
            {
                // Writes the field directly, so OnDurationChanged is not raised.
                selectedDuration = durations[0]; 
            }
        }

    }
}
