using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Services.EmergencyNumber;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Send an emergency (with a description and a photo); the emergency number.
    public class EmergencyTests
    {
        [Fact]
        public async Task AnEmergencyReachesTheServerWithThePositionAndItsDescriptionAndPhoto()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            StandInGeolocator.CurrentPosition = new Position { Latitude = 52.37, Longitude = 4.89, Accuracy = 10 };
            var connection = OrganizationConnection.Instance;
            var org = connection.Configuration;
            // The request uses the organization's desired accuracy and the first and last entries
            // of its timeout list.
            var request = new TimedLocationRequest(org.EmergencyLocationDesiredAccuracy, org.EmergencyLocationTimeouts[0], org.EmergencyLocationTimeouts.Last());
            var sender = new ReportSender(connection);
            var emergency = await sender.SendEmergencyAsync(request, false);
            var opened = -1;
            var closed = false;
            // Opening the details screen is expected to pass the emergency's id to the open action
            // and then call the close action.
            await Screen.Attach(new SendEmergencyViewModel(emergency.Id, id => opened = id, () => closed = true)).OpenDetailsScreen(true);

            var photo = Path.Combine(App.WorkingFolder, "emergency.jpg");
            // The photo is five bytes long; the server is expected to record a media item of size
            // 5.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 1, 2, 3 });
            // The description is expected back on the server exactly as sent, ampersand included.
            await sender.SendDescriptionAsync(emergency, "Smoke on floor 3 & rising");
            await sender.SendMediaInfoAsync(emergency, new ReportMediaInfo(MediaSource.Camera, MediaType.Photo, photo, "image/jpeg"));

            Assert.Equal(emergency.Id, opened);
            Assert.True(closed);
            var sent = App.Server.UserEvents.Single(e => e.EventId == emergency.Report.RemoteId);
            // The emergency goes out as type Panic with category id "1", at the position set
            // above.
            Assert.Equal(("Panic", "1", 52.37, 4.89), (sent.Type, sent.CategoryId, sent.Location.Latitude, sent.Location.Longitude));
            Assert.Equal(new[] { "Smoke on floor 3 & rising" }, sent.Descriptions);
            Assert.Equal(5, sent.Media.Single().Size);
            // SingleOrDefault returns null until the emergency is in the home list, so
            // WaitForAsync keeps waiting until then.
            var cell = new EmergencyCellViewModel(await AlertSession.WaitForAsync(home, list => list.OfType<EmergencyEvent>().SingleOrDefault()));
            home.OnPause();
            Assert.Equal(Res.strings.emergency_message_sent, cell.EventTitle);
            Assert.True(cell.HasLocation && cell.HasMedia);
            // Every media item of the report must be Completed once the photo has been sent.
            Assert.All(emergency.Report.Media, m => Assert.Equal(MediaStatus.Completed, m.Status));
        }

        [Fact]
        public async Task TheEmergencyScreenShowsAnErrorOfflineOrForAnUnknownEventAndCloses()
        {
            await Session.ConnectNewUserAsync();
            StandInGeolocator.CurrentPosition = new Position { Latitude = 1, Longitude = 2, Accuracy = 10 };
            var emergency = await new ReportSender(OrganizationConnection.Instance).SendEmergencyAsync(new StaticLocationRequest(StandInGeolocator.CurrentPosition), false);
            // The dialog count is taken first so that Skip picks out only the dialogs these two
            // screens show.
            var dialogs = Screen.Dialogs.Count;
            var closed = 0;
            var opened = false;

            // With false the screen is expected to show the CannotConnect dialog; with id -1, for
            // which there is no event, it shows the generic send-emergency error. Both screens
            // close and neither opens.
            await Screen.Attach(new SendEmergencyViewModel(emergency.Id, id => opened = true, () => closed++)).OpenDetailsScreen(false);
            await Screen.Attach(new SendEmergencyViewModel(-1, id => opened = true, () => closed++)).OpenDetailsScreen(true);

            var shown = Screen.Dialogs.Skip(dialogs).Select(d => d.Title).ToList();
            Assert.Equal(new[] { Errors.ByStatusCode(Error.CannotConnect).Title, Errors.ByStatusCode(Error.EventGenericSendEmergency).Title }, shown);
            Assert.Equal(2, closed);
            Assert.False(opened);
        }

        [Theory]
        [InlineData("GARVA", 1)]
        [InlineData("NORTH", 0)]
        public async Task ABetterSecondFixIsSentAsTheNewLocationWhereTheOrganizationAllowsUpdates(string orgCode, int updatesSent)
        {
            await Session.ConnectNewUserAsync(orgCode);
            // The first fix is coarse (300 m) and the second fine (5 m), which makes the second
            // one the better fix.
            var gps = new TwoFixes(new Position { Latitude = 10, Longitude = 20, Accuracy = 300 },
                                   new Position { Latitude = 10.0001, Longitude = 20.0001, Accuracy = 5 });

            var emergency = await new ReportSender(OrganizationConnection.Instance).SendEmergencyAsync(gps, false);
            // The event's send task is awaited before waiting for a location update.
            await emergency.SendTask;
            // Polls every 25 ms, up to 400 times (about 10 s), until the event records an update
            // with a location. For NORTH none may come, and the loop runs out.
            for (var i = 0; i < 400 && emergency.EventUpdateWithLocation == DateTime.MinValue; i++)
            {
                await Task.Delay(25);
            }

            var sent = App.Server.UserEvents.Single(e => e.EventId == emergency.Report.RemoteId);
            // The server keeps the first latitude. GARVA gets one update carrying the second fix
            // and NORTH none, while the local event holds the second fix in both cases.
            Assert.Equal(10, sent.Location.Latitude);
            Assert.Equal(updatesSent, sent.LocationUpdates.Count(l => l.Latitude == 10.0001));
            Assert.Equal(10.0001, emergency.Location.Latitude);
        }

        [Theory]
        [InlineData("AU", null, "000")]
        [InlineData(null, "DE", "112")]
        [InlineData(null, null, "911")]
        public async Task HomeResolvesTheEmergencyNumberFromThePositionThenTheSimThenTheRegion(string located, string sim, string number)
        {
            await Session.ConnectNewUserAsync();
            StandInGeolocator.CurrentPosition = new Position { Latitude = -35.28, Longitude = 149.13, Accuracy = 50 };
            // Cases: a geocoded country AU gives 000; no geocoded country but a DE SIM gives 112;
            // neither gives 911 as the last fallback.
            StandInGeocoder.CountryCode = located;
            StandInSimService.CountryCode = sim;
            // Cleared so that the wait below sees only the number resolved by this home screen.
            Settings.Instance.EmergencyNumber = null;
            try
            {
                // Opening home starts the resolution and the screen is paused at once; the test
                // only watches the setting.
                AlertSession.OpenHome().OnPause();
                for (var i = 0; i < 400 && Settings.Instance.EmergencyNumber != number; i++)
                {
                    await Task.Delay(25);
                }
            }
            finally
            {
                StandInGeocoder.CountryCode = null;
                StandInSimService.CountryCode = null;
            }

            Assert.Equal(number, Settings.Instance.EmergencyNumber);
        }

        // The device's GPS as the emergency screen's location request reads it: a quick first fix, then a better one.
        private class TwoFixes : ILocationRequest
        {
            private readonly Position first;
            private readonly Position second;

            public TwoFixes(Position first, Position second)
            {
                this.first = first;
                this.second = second;
            }

            /// <summary>
            /// Both positions are returned as completed tasks and the token is ignored, so both
            /// fixes arrive at once; Cancel does nothing.
            /// </summary>
            public Task<Position> GetFirstPosition(CancellationToken token = default) => Task.FromResult(first);

            public Task<Position> GetSecondPosition(CancellationToken token = default) => Task.FromResult(second);

            public void Cancel()
            {
            }
        }
    }
}
