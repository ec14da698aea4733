using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Track me.
    public class TrackMeTests
    {
        [Fact]
        public async Task TrackMeSendsThePositionUntilTheUserStopsIt()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            // A fixed position, so every posted position can be compared against it.
            StandInGeolocator.CurrentPosition = new Position { Latitude = 35.68, Longitude = 139.69, Accuracy = 8 };
            var userId = OrganizationConnection.Instance.User.UserId;
            var dismissed = 0;
            var popup = Screen.Attach(new TrackingPopupViewModel());
            popup.OnDurationChanged = () => { };
            popup.DismissPopup = () => dismissed++;
            popup.OnAppear();

            popup.ToggleTracking();
            // The server keeps positions of every test's users, so they are filtered by this user.
            // The first one marks that tracking has started.
            await WaitUntil(() => App.Server.TrackedPositions.Any(p => p.UserId == userId));
            var started = OrganizationConnection.Instance.Events.ActiveTrackingEvent;
            // Captured while tracking runs: the state title offers to stop, and the duration shows
            // the default of 5 minutes.
            var title = (popup.TrackingStateTitle, popup.SelectedDurationTitle);
            // Index 7, where 60 sits in the listed minutes. Chosen while tracking runs, it moves
            // the started event's ScheduledFinishTime to an hour from now, as asserted below.
            popup.SelectedDurationIndex = Array.IndexOf(new[] { 5, 10, 15, 20, 25, 30, 45, 60 }, 60);
            var finish = started.ScheduledFinishTime;
            popup.ToggleTracking();
            // Waits until the home list holds two tracking events, the start and the stop, and
            // returns them.
            var shown = await AlertSession.WaitForAsync(home, list => list.OfType<TrackingEvent>().Count() == 2 ? list.OfType<TrackingEvent>().ToList() : null);
            // The last position is posted as tracking stops, while the stop event reaches the list.
            await WaitUntil(() => App.Server.TrackedPositions.Count(p => p.UserId == userId) >= 2);
            popup.OnDissapear();
            home.OnPause();

            Assert.Equal((Res.strings.stop_tracking, "Track me for 5 minutes"), title);
            Assert.InRange(finish, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(60));
            // DismissPopup ran once for the start and once for the stop.
            Assert.Equal(2, dismissed);
            Assert.False(popup.IsTracking);
            var positions = App.Server.TrackedPositions.Where(p => p.UserId == userId).ToList();
            // Exactly two positions: one when tracking started and one as it stopped.
            Assert.Equal(2, positions.Count);
            Assert.All(positions, p => Assert.Equal((35.68, 139.69, 8.0), (p.Location.Latitude, p.Location.Longitude, p.Location.Accuracy)));
            var details = new TrackMeDetailsViewModel(started, OrganizationConnection.Instance);
            Assert.Equal(Res.strings.started_tracking, details.Title);
            Assert.Equal(string.Format(Res.strings.tracking_user_format, 1, finish.ToLocalizedString()), details.StartDescription);
            var stopped = shown.Single(e => e != started);
            // The second event is a stop, titled stopped_tracking in its cell. Stopping also
            // completes the start event.
            Assert.Equal((TrackingEventType.TrackingStopped, Res.strings.stopped_tracking), (stopped.TrackingEventType, new TrackingCellViewModel(stopped).Title));
            Assert.Equal(UserEventStatus.Completed, started.Status);
        }

        [Fact]
        public async Task WithLocationServicesOffTrackMeShowsTheSettingsDialogAndDoesNotStart()
        {
            await Session.ConnectNewUserAsync();
            var popup = Screen.Attach(new TrackingPopupViewModel { OnDurationChanged = () => { }, DismissPopup = () => { } });
            var dialogs = Screen.Dialogs.Count;
            StandInGeolocator.LocationServicesOn = false;
            try
            {
                popup.ToggleTracking();
                await WaitUntil(() => Screen.Dialogs.Count > dialogs);
            }
            finally
            {
                StandInGeolocator.LocationServicesOn = true;
            }

            // Dialogs[dialogs] is the first dialog this start produced.
            Assert.Equal(Errors.ByStatusCode(Error.LocationServicesDisabled).Title, Screen.Dialogs[dialogs].Title);
            Assert.False(popup.IsTracking);
            // The refused start created no tracking event.
            Assert.Empty(OrganizationConnection.Instance.Events.All.OfType<TrackingEvent>());
        }

        [Fact]
        public async Task ThePopupOpensWhenTheOrganizationsIntervalIsNotAListedDuration()
        {
            await Session.ConnectNewUserAsync();
            // 420 seconds is seven minutes, which the popup does not list, so it falls back to 10.
            App.Server.ChangeOrganization("GARVA", o => o.Settings.TrackerDefaultSecInterval = 420);
            try
            {
                // The server-side change reaches the app only through a configuration refresh.
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
                Assert.Equal(10, new TrackingPopupViewModel().SelectedDuration);
            }
            finally
            {
                // Restores the 60-second interval on the server and in the app for the tests that
                // follow.
                App.Server.ChangeOrganization("GARVA", o => o.Settings.TrackerDefaultSecInterval = 60);
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
            }
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            // 400 tries of 25 ms, about 10 s. The final check fails the test with a message if the
            // condition never held.
            for (var i = 0; i < 400 && !condition(); i++)
            {
                await Task.Delay(25);
            }
            Assert.True(condition(), "Waited 10 s.");
        }
    }
}
