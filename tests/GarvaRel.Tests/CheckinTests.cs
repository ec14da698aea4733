using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    // Check in and check out.
    public class CheckinTests
    {
        [Fact]
        public async Task CheckInAndOutReachTheServerWithThePositionAndSetTheOrganizationsStatus()
        {
            await Session.ConnectNewUserAsync();
            // Home is opened before sending so that its list can be watched for both events at the
            // end.
            var home = AlertSession.OpenHome();
            // The latitude 40.71 is asserted on every event the server receives for this user.
            StandInGeolocator.CurrentPosition = new Position { Latitude = 40.71, Longitude = -74.0, Accuracy = 15 };
            var sender = new LocationReportingSender(OrganizationConnection.Instance);

            var checkin = await sender.SendCheckinAsync();
            // Read between the two sends because the checkout changes it: CheckIn is expected
            // here, and CheckOut afterwards in the stored organization.
            var statusAfterCheckin = OrganizationConnection.Instance.Configuration.CheckinCheckoutStatus;
            var checkout = await sender.SendCheckoutAsync();

            var sent = App.Server.UserEvents.Where(e => e.UserId == OrganizationConnection.Instance.User.UserId).ToList();
            Assert.Equal(new[] { "Checkin", "Checkout" }, sent.Select(e => e.Type));
            Assert.All(sent, e => Assert.Equal(40.71, e.Location.Latitude));
            Assert.Equal(CheckinCheckoutStatus.CheckIn, statusAfterCheckin);
            // Reading the organization through the IDao from DiContainer shows that the status was
            // stored, not only held in memory.
            var stored = await DiContainer.Default.Resolve<IDao>().Find<Organization>(o => o.Id == OrganizationConnection.Instance.OrganizationId);
            Assert.Equal(CheckinCheckoutStatus.CheckOut, stored.CheckinCheckoutStatus);
            Assert.Equal(Res.strings.checked_in, new CheckinCellViewModel(checkin).EventTitle);
            Assert.Equal(Res.strings.checked_out, new CheckoutCellViewModel(checkout).EventTitle);
            // The finder returns the list itself or null, so WaitForAsync completes only once both
            // event objects are in the home list; NotNull fails if the timeout passes first.
            Assert.NotNull(await AlertSession.WaitForAsync(home, list => list.Contains(checkin) && list.Contains(checkout) ? list : null));
            home.OnPause();
        }

        [Fact]
        public async Task ACheckinFailsOfflineWithoutAPositionOrWhenTheServerRefusesIt()
        {
            await Session.ConnectNewUserAsync();
            var sender = new LocationReportingSender(OrganizationConnection.Instance);
            // The server's event count is taken before the failures; the last assertion expects
            // none of the three attempts to add an event.
            var sent = App.Server.UserEvents.Count;
            StandInGeolocator.CurrentPosition = new Position { Latitude = 1, Longitude = 2, Accuracy = 15 };
            StandInConnectivity.Connected = false;
            try
            {
                // Offline, the send throws GarvaRelException, and the finally block turns
                // connectivity back on even if this assertion fails.
                await Assert.ThrowsAsync<GarvaRelException>(sender.SendCheckinAsync);
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }
            // With location services off, the send returns a failed event instead of throwing; its
            // error is checked as LocationNotFound.
            StandInGeolocator.LocationServicesOn = false;
            CheckinEvent noPosition;
            try
            {
                noPosition = await sender.SendCheckinAsync();
            }
            finally
            {
                StandInGeolocator.LocationServicesOn = true;
            }

            // Removing the Checkin category from GARVA makes the server refuse the check-in;
            // Insert(1, …) puts it back at index 1, where it sits between Panic and Checkout.
            var checkinCategory = App.Server.Organizations.Single(o => o.Code == "GARVA").EventCategories.Single(c => c.Type == "Checkin");
            App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Remove(checkinCategory));
            try
            {
                await Assert.ThrowsAsync<RemoteReturnedNotOkException>(sender.SendCheckinAsync);
            }
            finally
            {
                App.Server.ChangeOrganization("GARVA", o => o.EventCategories.Insert(1, checkinCategory));
            }

            // All three failed check-ins stay in the local event list. Single tells the offline
            // and refused ones apart by Error and fails if either is missing or appears twice.
            var failed = OrganizationConnection.Instance.Events.All.OfType<CheckinEvent>().ToList();
            var offline = failed.Single(e => e.Error == Error.CannotConnect);
            var refused = failed.Single(e => e.Error == Error.PssPostEventFailure);
            Assert.Equal((UserEventStatus.Failed, Res.strings.check_in_failed), (refused.Status, new CheckinCellViewModel(refused).EventTitle));
            Assert.Equal(UserEventStatus.Failed, offline.Status);
            Assert.Equal(Res.strings.check_in_failed_connection_lost, new CheckinCellViewModel(offline).EventTitle);
            Assert.Equal((UserEventStatus.Failed, Error.LocationNotFound), (noPosition.Status, noPosition.Error));
            Assert.Equal(Res.strings.check_in_failed_could_not_locate, new CheckinCellViewModel(noPosition).EventTitle);
            Assert.Equal(sent, App.Server.UserEvents.Count);
        }

        [Fact]
        public async Task ACheckinWaitingForAPositionCanBeCancelledAndLeavesTheList()
        {
            await Session.ConnectNewUserAsync();
            // With no position the check-in cannot complete, so it stays in the list waiting.
            StandInGeolocator.CurrentPosition = null;
            // Not awaited yet: the task is awaited only after the cancel below.
            var sending = new LocationReportingSender(OrganizationConnection.Instance).SendCheckinAsync();
            CheckinEvent waiting = null;
            // Polls every 20 ms, up to 500 times (about 10 s), until the waiting check-in shows up
            // in the list.
            for (var i = 0; i < 500 && waiting == null; i++)
            {
                await Task.Delay(20);
                waiting = OrganizationConnection.Instance.Events.All.OfType<CheckinEvent>().SingleOrDefault();
            }
            var cell = new CheckinCellViewModel(waiting);
            var cancelEnabled = cell.IsCancelButtonEnabled;

            // Cancelling through the cell ends the pending send, which then returns the event with
            // status Cancelled.
            cell.CancelEvent();
            var cancelled = await sending;

            Assert.True(cancelEnabled);
            Assert.Equal(UserEventStatus.Cancelled, cancelled.Status);
            Assert.Empty(OrganizationConnection.Instance.Events.All.OfType<CheckinEvent>());
            Assert.DoesNotContain(App.Server.UserEvents, e => e.UserId == OrganizationConnection.Instance.User.UserId);
        }

        [Fact]
        public async Task WithoutACheckoutCategoryACheckinLeavesTheStatusAlone()
        {
            // NORTH is the organization whose configuration lacks checkout support, as asserted
            // below.
            await Session.ConnectNewUserAsync("NORTH");
            StandInGeolocator.CurrentPosition = new Position { Latitude = 1, Longitude = 2, Accuracy = 15 };

            var checkin = await new LocationReportingSender(OrganizationConnection.Instance).SendCheckinAsync();

            Assert.Equal(UserEventStatus.Completed, checkin.Status);
            Assert.False(OrganizationConnection.Instance.Configuration.IsCheckoutFeatureSupported);
            // A completed check-in is expected to leave the status at CheckOut when checkout is
            // not supported.
            Assert.Equal(CheckinCheckoutStatus.CheckOut, OrganizationConnection.Instance.Configuration.CheckinCheckoutStatus);
        }
    }
}
