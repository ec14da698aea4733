/*
 * Tests the home screen: the new user's alert list, archiving and refreshing, a refresh while
 * offline, opening an alert named by a push, and the app shortcut refresh. Each test connects a
 * new user, opens home through AlertSession and calls OnPause on it at the end. Tests that turn
 * connectivity off or change settings put them back in finally blocks, so later tests start from
 * the same state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    // Home event list; opening from a push notification or an app shortcut.
    public class HomeTests
    {
        [Fact]
        public async Task ANewUserSeesTheOrganizationsAlertUnreadOnHome()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();

            // The organization already holds this drill alert; the new user has not opened it, so
            // it counts as unread.
            var alert = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");
            var cell = new AlertCellViewModel(alert);

            Assert.False(cell.IsRead);
            Assert.False(cell.HasEnded);
            Assert.True(cell.HasMediaAttachment);
            Assert.Equal(AlertCellViewModel.LiveStatusBadgeInfo.ReplyBlackSign.ToString(), cell.LiveStatusBadge.ReplyIndicator);
            // The drill is the only unread alert a new user has.
            Assert.Equal(1, OrganizationConnection.Instance.Events.UnreadAlertsCount);
            home.OnPause();
        }

        [Fact]
        public async Task AnArchivedAlertLeavesTheListOnRefreshAndTheInboxShowsNoAlerts()
        {
            await Session.ConnectNewUserAsync();
            var published = AlertSession.Publish("Road closed");
            var home = AlertSession.OpenHome();
            await AlertSession.WaitForAlertAsync(home, published.Title);

            // The inbox list is read while the inbox filter is on, before the archive, and
            // compared after the refresh.
            home.InboxButtonClicked();
            var inbox = home.GetEventList();
            home.AllButtonClicked();
            // Archiving happens on the server only; the device learns of it through the refresh
            // below.
            App.Server.ArchiveAlert(published);
            // The second callback is the one that signals the refresh has finished.
            await AlertSession.WaitForCallbackAsync<bool>(done => home.RefreshEvents(() => { }, () => done(true)), "the refresh");

            Assert.DoesNotContain(inbox, e => e is Alert);
            Assert.DoesNotContain(home.GetEventList(), e => e is Alert a && a.Title == published.Title);
            // The alert is looked up by its delivery task id, the id the device stores it under.
            Assert.Null(OrganizationConnection.Instance.Events.FindAlert(App.Server.DeliveryTasks.Single(t => t.Alert == published).DeliveryTaskId));
            home.OnPause();
        }

        [Fact]
        public async Task ARefreshWhileOfflineShowsAnErrorAndEnds()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            // Counting the dialogs first lets the assertion look only at dialogs raised by this
            // refresh.
            var dialogs = Screen.Dialogs.Count;
            StandInConnectivity.Connected = false;
            try
            {
                await AlertSession.WaitForCallbackAsync<bool>(done => home.RefreshEvents(() => { }, () => done(true)), "the refresh");
            }
            finally
            {
                // Connectivity comes back even if the wait fails, so later tests are not left
                // offline.
                StandInConnectivity.Connected = true;
            }

            Assert.False(home.IsRefreshing);
            // The offline refresh raises exactly one dialog, with the same title as the
            // cannot-connect error in the error tests.
            Assert.Equal("Cannot connect", Screen.Dialogs.Skip(dialogs).Single().Title);
            home.OnPause();
        }

        [Fact]
        public async Task APushForAnAlertNotFetchedYetOpensItWhenItArrives()
        {
            await Session.ConnectNewUserAsync();
            var published = AlertSession.Publish("Gas leak");
            var taskId = App.Server.DeliveryTasks.Single(t => t.Alert == published).DeliveryTaskId;
            // The push's message id is stored before home opens, as it would be when the app
            // starts from a notification.
            Settings.Instance.MessageIdFromPush = taskId;

            HomeViewModel home = null;
            var opened = await AlertSession.WaitForCallbackAsync<IEvent>(open =>
            {
                // The open callback receives the alert named by the push once the refresh has
                // fetched it.
                home = AlertSession.OpenHome((ev, api) => open(ev));
                home.RefreshEvents(() => { }, () => { });
            }, "the alert of the push to open");

            Assert.Equal(taskId, ((Alert)opened).RemoteId);
            // Once the alert has opened, the stored push id is cleared.
            Assert.Null(Settings.Instance.MessageIdFromPush);
            home.OnPause();
        }

        [Fact]
        public async Task TheShortcutRefreshOffersTheLatestAlertThatHasNotEnded()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            var live = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");
            // The pause of just over a second separates the two publish times, so the ended alert
            // is the newest.
            await Task.Delay(1100);
            var ended = AlertSession.Publish("Power cut (over)");
            // A start two hours ago and an end one hour ago make this alert already over.
            ended.Start = DateTimeOffset.UtcNow.AddHours(-2);
            ended.End = DateTimeOffset.UtcNow.AddHours(-1);

            await AlertSession.WaitForCallbackAsync<bool>(done => home.RefreshAlertAsync(() => done(true)), "the shortcut refresh");

            Assert.Equal(ended.Title, ((Alert)OrganizationConnection.Instance.Events.All.First()).Title);
            // The newest alert has ended, so the shortcut offers the live drill instead.
            Assert.Equal(live.Id, AppShortcutHelper.GetLatestLiveAlertForAppShortcut().Id);
            Assert.True(StandInAppShortcut.ShortcutsCreated);
            home.OnPause();
        }
    }
}
