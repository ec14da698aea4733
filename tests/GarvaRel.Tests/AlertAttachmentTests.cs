/*
 * Checks two ways an alert's attachment reaches the user. In the first test, a seeded alert's text
 * attachment is opened in the media viewer from the file downloaded with the alert, and its
 * content is compared with the server's copy. In the second test, the test publishes its own alert
 * with a KML attachment and presses the download button twice. It expects a success dialog and a
 * file in the downloads folder the first time, and a file-exists dialog the second time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Event;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    // An alert's attachments: downloaded with the alert, opened, and saved to the device.
    public class AlertAttachmentTests
    {
        [Fact]
        public async Task AnAttachmentOpensFromTheFileDownloadedWithTheAlert()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");
            // The single row whose main file is the text file is picked; Attachments[1] of the
            // server's alert is expected to hold that same text.
            var row = EventDetailsDataSourceFactory.DataSourceFactory(alert).Rows.OfType<AlertAttachmentViewModel>()
                .Single(r => r.AttachmentFromAlert.MainFileName == "drill-instructions.txt");
            var viewer = Screen.Attach(new PresentMediaViewModel());

            // The thumbnail is requested before the file is opened, and its file must exist
            // afterwards.
            var thumbnail = await row.GetThumbnailFileNameAsync();
            // OpenMediaFromAlert reports the local path and media type through its callback, and
            // the wait turns these into a tuple.
            var (path, type) = await AlertSession.WaitForCallbackAsync<(string, MediaType)>(present => viewer.OpenMediaFromAlert(
                alert.RemoteId, row.AttachmentFromAlert.MainMediaId, AlertAttachmentFileDownloader.AlertAttachmentFileType.MainMedia,
                (file, mediaType) => present((file, mediaType))), "the attachment");

            Assert.Equal(MediaType.Text, type);
            Assert.Equal(App.Server.Alerts.Single(a => a.Title == alert.Title).Attachments[1].Text, File.ReadAllText(path));
            Assert.True(File.Exists(thumbnail));
            Assert.Equal(GarvaRel.Shared.Media.MediaInfo.MediaStatus.Ready, await viewer.GetDownloadStatus(row.AttachmentFromAlert.MainMediaId));
            home.OnPause();
        }

        [Fact]
        public async Task AMapFileIsSavedToDownloadsAndAnExistingCopyIsKeptUnlessTheUserReplacesIt()
        {
            await Session.ConnectNewUserAsync();
            var published = AlertSession.Publish("Evacuation routes", null, ("routes.kml", "application/vnd.google-earth.kml+xml", "<kml/>"));
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, published.Title);
            var mediaId = published.Attachments.Single().MediaId;
            // A random file name keeps any copy from an earlier run out of the way, since such a
            // copy would make the first press hit the file-exists case.
            var fileName = "routes-" + Guid.NewGuid().ToString("N") + ".kml";
            var viewer = Screen.Attach(new PresentMediaViewModel());

            // Each press is paired with the dialog count taken just before it, so
            // WaitForDialogAsync returns the dialog that this press opened.
            var dialogs = Screen.Dialogs.Count;
            viewer.OnDownloadButtonClick(alert.RemoteId, mediaId, fileName, completed => { }, () => { });
            var saved = await AlertSession.WaitForDialogAsync(dialogs);
            dialogs = Screen.Dialogs.Count;
            viewer.OnDownloadButtonClick(alert.RemoteId, mediaId, fileName, completed => { }, () => { });
            var exists = await AlertSession.WaitForDialogAsync(dialogs);
            // The pause gives a further dialog time to appear, so the check that exactly one
            // dialog followed the second press can catch it.
            await Task.Delay(200);

            Assert.True(viewer.IsDownloadableFileType(MediaType.Kml));
            Assert.Equal(Res.strings.file_download_success_title, saved.Title);
            Assert.Equal("<kml/>", File.ReadAllText(Path.Combine(((StandInFileManager)DiContainer.Default.Resolve<IFileManager>()).DownloadsPath, fileName)));
            Assert.Equal(Res.errors.file_already_exists_title, exists.Title);
            // Only the file-exists dialog follows the second press; no replacement is chosen, so
            // the first copy's content stays as checked above.
            Assert.Equal(dialogs + 1, Screen.Dialogs.Count);
            Assert.True(viewer.IsDownloadCompleted());
            home.OnPause();
        }
    }
}
