/*
 * Tests location tracking: schedules an administrator sends, the user's switch on the organization
 * screen, and the one-time question about sending the location with alert responses. The server's
 * schedule changes reach the device through SendScheduleAsync, which refreshes events right after
 * sending. Positions the device sends are read back from the server, filtered to the current user,
 * and WaitForPositionAsync polls for them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.DialogViewModels;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Location preferences and location tracking scheduled by an administrator.
    public class LocationTrackingTests
    {
        [Fact]
        public async Task AnEnforcedScheduleSendsThePositionUntilTheAdministratorDeletesIt()
        {
            await Session.ConnectNewUserAsync();
            // The geolocator reports this fixed position, so the position the server receives can
            // be matched exactly.
            StandInGeolocator.CurrentPosition = new Position { Latitude = -33.87, Longitude = 151.21, Accuracy = 20 };
            // An enforced schedule runs without the user's consent.
            var schedule = Schedule(enforce: true);
            // Only dialogs raised after this count are checked below.
            var dialogs = Screen.Dialogs.Count;

            await SendScheduleAsync("start", schedule);
            var position = await WaitForPositionAsync();
            // The state is captured while tracking runs, before update and delete change it.
            var running = (LocationTrackingViewModel.Instance.GetActiveScheduleRunningState(), OrganizationConnection.Instance.Configuration.UserStartedLocationTracking);
            // An update changes the interval from 1 minute to 15, and the device's interval
            // follows.
            schedule.Interval = 15;
            await SendScheduleAsync("update", schedule);
            var updatedInterval = LocationTrackingViewModel.Instance.LocationTrackingIntervalInMinutes;
            await SendScheduleAsync("delete", schedule);

            Assert.Equal((-33.87, 151.21), (position.Location.Latitude, position.Location.Longitude));
            Assert.Equal((ScheduleRunningState.STARTED, true), running);
            Assert.Equal(15, updatedInterval);
            // Starting an enforced schedule shows a dialog whose title comes from
            // StandInLocationTrackingIntimationUi.
            Assert.Equal(StandInLocationTrackingIntimationUi.Title, Screen.Dialogs.Skip(dialogs).First().Title);
            // Deleting the schedule stops tracking.
            Assert.Equal(ScheduleRunningState.STOPPED, LocationTrackingViewModel.Instance.GetActiveScheduleRunningState());
        }

        [Fact]
        public async Task AScheduleTheUserMayDeclineTracksOnlyWhileTheUsersSwitchIsOn()
        {
            await Session.ConnectNewUserAsync();
            StandInGeolocator.CurrentPosition = new Position { Latitude = 1, Longitude = 2, Accuracy = 20 };
            await SendScheduleAsync("start", Schedule(enforce: false));
            // The organization screen's view model holds the user's location switch for a schedule
            // the user may decline.
            var info = Screen.Attach(new OrganizationInfoViewViewModel(null));
            info.LoadDataForOrganization(OrganizationConnection.Instance.Configuration);
            // Before the user turns the switch on, nothing has been sent for a schedule that is
            // not enforced.
            var sentBefore = Positions().Count;
            // One slot per switch change; a slot stays null if the callback never runs.
            var switchShows = new bool?[3];
            var permissionDialog = false;

            await info.CheckLocationAndMarkPreference(true, on => switchShows[0] = on);
            await WaitForPositionAsync();
            await info.CheckLocationAndMarkPreference(false, on => switchShows[1] = on);
            // With the app's location permission off, turning tracking on asks for permission
            // instead of switching.
            StandInGeolocator.AppLocationPermission = false;
            try
            {
                await info.CheckLocationAndMarkPreference(true, on => switchShows[2] = on, () => permissionDialog = true);
            }
            finally
            {
                // The permission comes back even on failure, so later tests keep location access.
                StandInGeolocator.AppLocationPermission = true;
            }

            Assert.Equal(0, sentBefore);
            // On, then off, then no change: without permission the switch callback is not called,
            // and the permission callback runs instead.
            Assert.Equal(new bool?[] { true, false, null }, switchShows);
            Assert.True(permissionDialog);
            Assert.False(OrganizationConnection.Instance.Configuration.UserStartedLocationTracking);
            // The disclaimer shows the schedule's interval, 1 minute here.
            Assert.Contains("1 minute", info.LocationDisclaimerText);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public async Task AnOrganizationSendingTheLocationWithResponsesAsksTheUserOnce(int button, bool allowed)
        {
            // The dialog count is taken before the user connects, because connecting can already
            // raise the question.
            var dialogs = Screen.Dialogs.Count;
            var previous = Screen.Answer;
            // Only this dialog gets the case's button; every other dialog is answered as before.
            Screen.Answer = dialog => dialog.Title == Res.strings.location_access_sending_with_alert_response_title ? button : previous(dialog);
            try
            {
                await Session.ConnectNewUserAsync();
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
            }
            finally
            {
                // The previous answerer comes back even on failure, so the override does not leak
                // into other tests.
                Screen.Answer = previous;
            }

            var org = OrganizationConnection.Instance.Configuration;
            // The question appears once, though configuration is loaded both on connect and on the
            // extra refresh.
            Assert.Single(Screen.Dialogs.Skip(dialogs), d => d.Title == Res.strings.location_access_sending_with_alert_response_title);
            // Button 0 allows sending the location and button 1 refuses it; either way the
            // organization's current send-with-response setting is stored as previous, which keeps
            // the question from coming back.
            Assert.Equal((allowed, true), (org.UserLocationPreference, org.PrevSendLocationWithResponse));
        }

        private static LocationTrackingSchedule Schedule(bool enforce)
        {
            // Start one minute ago and end in 30 minutes make the schedule active now. The random
            // id, from 1 to 99999, keeps schedules of separate tests apart.
            return new LocationTrackingSchedule
            {
                ScheduleId = new Random().Next(1, 100000),
                Interval = 1,
                EnforceAdminPreference = enforce,
                StartDate = DateTime.UtcNow.AddMinutes(-1),
                EndDate = DateTime.UtcNow.AddMinutes(30)
            };
        }

        // The administrator's change reaches the device on its next poll.
        private static async Task SendScheduleAsync(string scheduleEvent, LocationTrackingSchedule schedule)
        {
            App.Server.SendLocationTrackingSchedule(scheduleEvent, schedule, new[] { AlertSession.CurrentUser });
            await OrganizationConnection.Instance.Events.RefreshAsync();
        }

        private static System.Collections.Generic.List<TrackedPosition> Positions()
        {
            // Only the current user's positions count, since the server keeps those of every user.
            return App.Server.TrackedPositions.Where(p => p.UserId == OrganizationConnection.Instance.User.UserId).ToList();
        }

        private static async Task<TrackedPosition> WaitForPositionAsync()
        {
            // Polls every 25 ms, at most 400 times, so it waits up to 10 seconds; First then
            // throws if nothing arrived.
            for (var i = 0; i < 400 && Positions().Count == 0; i++)
            {
                await Task.Delay(25);
            }
            return Positions().First();
        }
    }
}
