/*
 * Sends reports through ReportSender to App.Server and checks what the server received. It also
 * checks how ReportCellViewModel and MediaCellViewModel present the stored events. The tests
 * change StandInConnectivity and StandInGeolocator inside try/finally blocks so later tests get
 * the defaults back. Photo writes a zero-filled file of a given size under App.WorkingFolder.
 * WaitForAsync polls a lookup every 25 ms, up to 400 times, for results that arrive in the
 * background, such as a retried send.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Shared.ViewModel.MapModel;
using GarvaRel.Stubs.Platform;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Send a report with media, retry and cancel it.
    public class ReportTests
    {
        [Fact]
        public async Task AReportWithAPhotoReachesTheServerAtTheChosenPlace()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            var selection = Screen.Attach(new ReportSelectionViewModel());
            var category = selection.EventCategories.First();
            // The map starts at a different point than the user location set next, so the
            // coordinates the server receives show that the report used the user location.
            var map = Screen.Attach(new ComposeReportMapViewModel(new AHLatLng(48.85, 2.35), new AHLatLng(48.85, 2.35)));
            map.UserLocation = new AHLatLng(48.86, 2.34);
            // The message arrives trimmed: " Broken window " is received as "Broken window".
            var report = new Report(category, " Broken window ", new LocationPod(map.UserLocation));
            report.Media.Add(Photo("window.jpg", 7));

            var sent = await new ReportSender(OrganizationConnection.Instance).SendReportAsync(report);

            // Of the organization's categories, only these two titles are offered for reporting,
            // and the first has id "5".
            Assert.Equal(new[] { "Facility issue", "Suspicious activity" }, selection.EventCategories.Select(c => c.Title));
            var received = App.Server.UserEvents.Single(e => e.EventId == report.RemoteId);
            Assert.Equal(("Report", "5", "Broken window", 1), (received.Type, received.CategoryId, received.Message, received.NumberOfAttachments));
            Assert.Equal((48.86, 2.34), (received.Location.Latitude, received.Location.Longitude));
            var photo = received.Media.Single();
            // Type, extension and content type come from the photo, and the size is the 7 bytes
            // Photo wrote.
            Assert.Equal(("Photo", ".jpg", "image/jpeg", 7), (photo.Type, photo.Ext, photo.ContentType, photo.Size));
            // The home screen's list must show the sent event; OnPause afterwards stops the home
            // screen.
            var shown = await AlertSession.WaitForAsync(home, list => list.OfType<ReportEvent>().SingleOrDefault());
            home.OnPause();
            // The event shown must be the same object SendReportAsync returned.
            Assert.Same(sent, shown);
            var cell = new ReportCellViewModel(shown);
            Assert.Equal(UserEventStatus.Completed, cell.Status);
            Assert.True(cell.HasLocation && cell.HasMedia && !cell.IsRetryVisible && !cell.IsFailedMedia);
        }

        [Fact]
        public async Task AReportThatFailedOfflineIsSentWithItsPhotoOnRetry()
        {
            await Session.ConnectNewUserAsync();
            var report = new Report(OrganizationConnection.Instance.EventCategories.Reports.First(), "Leak");
            report.Media.Add(Photo("leak.jpg", 3));
            // Offline, sending throws, yet the report stays among the organization's events as a
            // failed one.
            StandInConnectivity.Connected = false;
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(() => new ReportSender(OrganizationConnection.Instance).SendReportAsync(report));
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }
            var failed = OrganizationConnection.Instance.Events.All.OfType<ReportEvent>().Single();
            var cell = new ReportCellViewModel(failed);
            // Captured before the retry, because the cell shows the unable-to-send text and a
            // retry button only while the report is failed.
            var whileFailed = (cell.FromName, cell.IsRetryVisible);

            cell.RetrySendReport();
            // The retry runs in the background, so the lookup waits until the server holds the
            // event with its one photo.
            var received = await WaitForAsync(() => App.Server.UserEvents.SingleOrDefault(e => e.EventId == report.RemoteId && e.Media.Count == 1));

            Assert.Equal((Res.strings.report_unable_to_send, true), whileFailed);
            Assert.Equal("Leak", received.Message);
            Assert.Equal(UserEventStatus.Completed, failed.Status);
        }

        [Fact]
        public async Task AReportWaitingForAPositionCanBeCancelledAndRetried()
        {
            await Session.ConnectNewUserAsync();
            // With no position available, the request for LegacyLocationRequest(100, 60 s) keeps
            // the send waiting, so it can be cancelled partway through.
            StandInGeolocator.CurrentPosition = null;
            var report = new Report(OrganizationConnection.Instance.EventCategories.Reports.First(), "Noise");
            var sender = new ReportSender(OrganizationConnection.Instance);
            var sending = sender.SendReportAsync(report, new LegacyLocationRequest(100, TimeSpan.FromSeconds(60)));
            var waiting = await WaitForAsync(() => OrganizationConnection.Instance.Events.All.OfType<ReportEvent>().SingleOrDefault());
            var cell = new ReportCellViewModel(waiting);
            var cancelVisible = cell.IsCancelVisible;

            // Cancelling ends the pending send, so the task awaited next completes.
            cell.CancelReport();
            await sending;

            Assert.True(cancelVisible);
            Assert.Equal((UserEventStatus.Cancelled, Res.strings.report_cancelled, true), (cell.Status, cell.FromName, cell.IsRetryVisible));
            Assert.Contains(waiting, OrganizationConnection.Instance.Events.All);
            // Nothing from this user may reach the server, even though the cancelled event stays
            // listed locally with a retry button.
            Assert.DoesNotContain(App.Server.UserEvents, e => e.UserId == OrganizationConnection.Instance.User.UserId);
        }

        [Fact]
        public async Task APhotoThatFailsToUploadIsMarkedFailedAndSentOnRetry()
        {
            await Session.ConnectNewUserAsync();
            var report = new Report(OrganizationConnection.Instance.EventCategories.Reports.First(), "Graffiti");
            var media = Photo("graffiti.jpg", 4);
            // With its file deleted, the photo fails to upload while the report itself is still
            // sent.
            File.Delete(media.Path);
            report.Media.Add(media);
            var sent = await new ReportSender(OrganizationConnection.Instance).SendReportAsync(report);
            var failed = (media.Status, new ReportCellViewModel(sent).IsFailedMedia);
            var mediaCell = new MediaCellViewModel { DescriptorEvent = sent, InfoMedia = media };
            var retryVisible = mediaCell.IsRetryVisible;

            // Writing 4 bytes back to the same path lets RetryAction upload the photo, and the
            // server then records a size of 4.
            File.WriteAllBytes(media.Path, new byte[4]);
            mediaCell.RetryAction();
            var received = await WaitForAsync(() => App.Server.UserEvents.Single(e => e.EventId == report.RemoteId).Media.SingleOrDefault());

            Assert.Equal((MediaStatus.Failed, true), failed);
            Assert.True(retryVisible);
            Assert.Equal(4, received.Size);
        }

        [Fact]
        public async Task SentEventsAreShownAgainWithTheirReportAfterReconnecting()
        {
            var org = await Session.ConnectNewUserAsync();
            // Latitude 10 of this location is checked again after reconnecting.
            var report = new Report(OrganizationConnection.Instance.EventCategories.Reports.First(), "Stored", new LocationPod(10, 20, 0, 5f, DateTime.UtcNow));
            report.Media.Add(Photo("stored.jpg", 2));
            await new ReportSender(OrganizationConnection.Instance).SendReportAsync(report);

            // Disconnecting and reconnecting with the same configuration must restore the event,
            // its report and the media status from storage.
            await OrganizationConnection.DisconnectAsync();
            await OrganizationConnection.ConnectAsync(org);

            var loaded = OrganizationConnection.Instance.Events.All.OfType<ReportEvent>().Single();
            Assert.Equal((UserEventStatus.Completed, report.RemoteId, "Stored", 10.0), (loaded.Status, loaded.Report.RemoteId, loaded.Report.Message, loaded.Location.Latitude));
            Assert.Equal(MediaStatus.Completed, loaded.Report.Media.Single().Status);
        }

        [Fact]
        public async Task RefreshingTheReportScreenShowsTheAdministratorsNewCategory()
        {
            await Session.ConnectNewUserAsync();
            var selection = Screen.Attach(new ReportSelectionViewModel());
            // A new category with id "6" is added on the server for GARVA and removed in the
            // finally, so other tests see the original set.
            var category = new GarvaRel.Stubs.Server.EventCategory { Id = "6", Type = "Report", Title = "Blocked exit" };
            App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Add(category));
            try
            {
                // RefreshCategoriesEvents signals completion through its second callback, and the
                // first is left empty.
                await AlertSession.WaitForCallbackAsync<bool>(done => selection.RefreshCategoriesEvents(() => { }, () => done(true)), "the refresh");
            }
            finally
            {
                App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Remove(category));
            }
            // Offline, the refresh still ends, so the screen stops waiting.
            StandInConnectivity.Connected = false;
            try
            {
                await AlertSession.WaitForCallbackAsync<bool>(done => selection.RefreshCategories(() => done(true)), "the offline refresh");
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }

            // After both refreshes the screen has stopped refreshing, and the category fetched
            // online is still listed first after the offline refresh.
            Assert.False(selection.IsRefreshing);
            Assert.Equal("Blocked exit", selection.EventCategories.First().Title);
        }

        [Fact]
        public async Task WithLocationServicesOffTheReportScreenOffersTheSettings()
        {
            await Session.ConnectNewUserAsync();
            var selection = Screen.Attach(new ReportSelectionViewModel());
            var settingsOpened = false;
            selection.OpenLocationSettingsCallback = () => settingsOpened = true;
            var dialogs = Screen.Dialogs.Count;
            StandInGeolocator.LocationServicesOn = false;
            bool mayCompose;
            try
            {
                // With location services off, the dialog must call the settings callback and
                // return false, so no report is composed.
                mayCompose = await selection.LocationDisabledSettingsDialog();
            }
            finally
            {
                StandInGeolocator.LocationServicesOn = true;
            }

            Assert.False(mayCompose);
            Assert.True(settingsOpened);
            // Exactly one dialog, carrying the device-level template text, may be shown.
            Assert.Equal(Res.strings.location_permission_report_template_device_level, Screen.Dialogs.Skip(dialogs).Single().Message);
        }

        private static ReportMediaInfo Photo(string name, int size)
        {
            // The GUID prefix keeps each file unique between tests, and the file is filled with
            // size zero bytes and described as a JPEG from the gallery.
            var path = Path.Combine(App.WorkingFolder, Guid.NewGuid().ToString("N") + "-" + name);
            File.WriteAllBytes(path, new byte[size]);
            return new ReportMediaInfo(MediaSource.Gallery, MediaType.Photo, path, "image/jpeg");
        }

        private static async Task<T> WaitForAsync<T>(Func<T> find) where T : class
        {
            // Up to 400 tries 25 ms apart, about 10 s, return the first non-null result; otherwise
            // a TimeoutException is thrown.
            for (var i = 0; i < 400; i++)
            {
                var found = find();
                if (found != null)
                {
                    return found;
                }
                await Task.Delay(25);
            }
            throw new TimeoutException("Waited 10 s.");
        }
    }
}
