using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Event;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Read and respond to or acknowledge an alert, from its details screen.
    public class AlertReplyTests
    {
        [Fact]
        public async Task AChosenResponseReachesTheServerAndShowsOnTheAlert()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");

            var details = await ReplyAsync(alert, options => options.Single(o => o.Text == "I need help"));

            // The server's copy is found by title, and the reply by the current user's id.
            var reply = App.Server.Alerts.Single(a => a.Title == alert.Title).Replies.Single(r => r.UserId == AlertSession.CurrentUser.UserId);
            Assert.Equal(Store.TaskResponded, reply.Status);
            Assert.Equal(2, reply.OptionId);
            // Only two decimals are compared, so the fixed latitude 52.3705 passes as 52.37.
            Assert.Equal(52.37, reply.Location.Latitude, 2);
            Assert.True(alert.IsRead);
            Assert.False(details.ShouldShowReplyButton);
            var replyRow = EventDetailsDataSourceFactory.DataSourceFactory(alert).Rows.OfType<EventReplyCellViewModel>().Single();
            Assert.Equal("I need help", replyRow.TitleValue);
            home.OnPause();
        }

        [Fact]
        public async Task AnAlertWithoutResponseOptionsIsAcknowledged()
        {
            await Session.ConnectNewUserAsync();
            var published = AlertSession.Publish("Parking lot closed");
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, published.Title);

            await ReplyAsync(alert, null);

            // Without response options, both the delivery task and the single reply end as
            // acknowledged.
            Assert.Equal(Store.TaskAcknowledged, App.Server.DeliveryTasks.Single(t => t.Alert == published).Status);
            Assert.Equal(Store.TaskAcknowledged, published.Replies.Single().Status);
            Assert.Equal(AlertStatus.Acknowledged, alert.Status);
            Assert.Equal(Res.strings.acknowledged, alert.SelectedResponseString);
            home.OnPause();
        }

        [Fact]
        public async Task AReplyTheServerRefusesShowsAnErrorAndLeavesTheAlertUnanswered()
        {
            await Session.ConnectNewUserAsync();
            // Response options 1 and 2 make the popup open. The alert is archived on the server
            // after home has it, and the test expects the server to refuse the reply.
            var published = AlertSession.Publish("Shelter in place", new[] { 1, 2 });
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, published.Title);
            App.Server.ArchiveAlert(published);
            var dialogs = Screen.Dialogs.Count;

            var details = await ReplyAsync(alert, options => options.First());

            // Exactly one dialog follows the reply, the error.
            Assert.Single(Screen.Dialogs.Skip(dialogs));
            Assert.Empty(published.Replies);
            Assert.False(alert.HasReplied);
            Assert.True(details.ShouldShowReplyButton);
            home.OnPause();
        }

        // The details screen: opened (marks the alert read), reply pressed, and the option picked in the popup that opens
        // for an alert with response options; returns when the screen is told to update.
        private static async Task<AlertDetailsViewModel> ReplyAsync(Alert alert, Func<System.Collections.Generic.List<ResponseOption>, ResponseOption> pick)
        {
            // The fixed position is what the reply's location is taken from; the finally block
            // clears it even if the wait fails.
            StandInGeolocator.CurrentPosition = new Position { Latitude = 52.3705, Longitude = 4.896, Accuracy = 10, Timestamp = DateTimeOffset.UtcNow };
            try
            {
                AlertDetailsViewModel details = null;
                await AlertSession.WaitForCallbackAsync<bool>(updated =>
                {
                    // pick is null in the acknowledge case, where the popup callback that calls it
                    // is not expected to run.
                    details = Screen.Attach(new AlertDetailsViewModel(alert, a => details.ResponseOptionSelected(pick(a.Responses)),
                                                                      () => { }, () => updated(true), () => { }));
                    details.OnCreate();
                    details.ReplyClicked();
                }, "the reply");
                return details;
            }
            finally
            {
                StandInGeolocator.CurrentPosition = null;
            }
        }
    }
}
