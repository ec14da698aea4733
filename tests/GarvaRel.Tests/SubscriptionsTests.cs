using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Stubs.Platform;
using Res;
using Shared.Model.SelfService;
using Shared.ViewModel.SelfService;
using Xunit;

namespace GarvaRel.Tests
{
    public class SubscriptionsTests
    {
        [Fact]
        public async Task ASubscriptionIsAddedChangedAndRemoved()
        {
            await Session.ConnectNewUserAsync();
            var subscriptions = await OpenSubscriptionsAsync();
            // A freshly registered user starts with no active subscription.
            Assert.False(subscriptions.IsActiveSubscriptionAvailable);

            // Add: the select screen lists the organizations by initial; the user picks one and sets its start.
            var select = Screen.Attach(new SelectOrgSubscriptionViewModel(subscriptions.Subscriptions.AvailableSubscriptions, () => { }));
            // The working list mixes one-letter initial headers with the organizations.
            // OfType<ListEntry> below skips the headers.
            select.FetchSubscriptions();
            Assert.Equal(new[] { "C", "City Emergency Management", "H", "Harbor District", "N", "North Campus" },
                         select.WorkingSubscriptionsList.Select(e => e.Name));
            // Turns the picked list entry into an OrgSubscription whose dates can be set.
            var harbor = select.GetSelectedSubscription(select.WorkingSubscriptionsList.OfType<ListEntry>().Single(e => e.OrgCode == "HARBOR"));
            // A week ahead, so the subscription has not started and may still be edited.
            var start = DateTime.Today.AddDays(7);
            harbor.StartDate = start.ToDateString();
            subscriptions.TempWorkingSubscriptionList.Add(harbor);
            Assert.True(await subscriptions.AddUpdateOrganizationSubscriptionsAsync(subscriptions.TempWorkingSubscriptionList, ScreenType.Add));

            // The server's answer is read back, not the objects the test edited.
            subscriptions = await OpenSubscriptionsAsync();
            var active = Assert.Single(subscriptions.Subscriptions.ActiveSubscriptions);
            // Without an end date, Duration shows strings.none after the dash. Adding moves the
            // organization out of the available list.
            Assert.Equal(("HARBOR", $"{start.ToDateString()} - {strings.none}"), (active.OrgCode, active.Duration));
            Assert.DoesNotContain(subscriptions.Subscriptions.AvailableSubscriptions, s => s.OrgCode == "HARBOR");

            // Change: it has not started yet, so it may get an end date.
            var end = start.AddDays(30);
            // A start in the future is not started, so this check shows no dialog.
            Assert.False(subscriptions.IsSubscriptionStarted(DateTime.Parse(active.StartDate)));
            Assert.True(subscriptions.IsEndDateEqualOrLater(active.StartDate, end.ToDateString()));
            active.EndDate = end.ToDateString();
            // ScreenType.Edit sends the same subscription, now with an end date, as a change.
            Assert.True(await subscriptions.AddUpdateOrganizationSubscriptionsAsync(new List<OrgSubscription> { active }, ScreenType.Edit));

            subscriptions = await OpenSubscriptionsAsync();
            active = Assert.Single(subscriptions.Subscriptions.ActiveSubscriptions);
            Assert.Equal($"{start.ToDateString()} - {end.ToDateString()}", active.Duration);

            // Remove, confirmed in the dialog.
            Assert.True(await subscriptions.RemoveSubscriptionsAsync(active, () => { }));
            // The same view model already reports no active subscription before the screen is
            // reopened.
            Assert.False(subscriptions.IsActiveSubscriptionAvailable);
            subscriptions = await OpenSubscriptionsAsync();
            Assert.Empty(subscriptions.Subscriptions.ActiveSubscriptions);
            // The removed organization is offered again.
            Assert.Contains(subscriptions.Subscriptions.AvailableSubscriptions, s => s.OrgCode == "HARBOR");
        }

        [Fact]
        public async Task DatesAreCheckedAndTheServersRefusalsAreShown()
        {
            await Session.ConnectNewUserAsync();
            var subscriptions = await OpenSubscriptionsAsync();
            var today = DateTime.Today;
            // Marks where the dialogs of the checks below begin.
            var dialogs = Screen.Dialogs.Count;

            // End before start fails and shows start_end_error_message. strings.none as the end
            // passes without a dialog. A start of yesterday counts as started, and that check
            // shows subscription_started_error_message even though it returns true. The assert
            // below proves there are exactly these two dialogs, in this order.
            Assert.False(subscriptions.IsEndDateEqualOrLater(today.AddDays(2).ToDateString(), today.AddDays(1).ToDateString()));
            Assert.True(subscriptions.IsEndDateEqualOrLater(today.ToDateString(), strings.none));
            Assert.True(subscriptions.IsSubscriptionStarted(today.AddDays(-1)));
            Assert.Equal(new[] { strings.start_end_error_message, strings.subscription_started_error_message },
                         Screen.Dialogs.Skip(dialogs).Select(d => d.Message));

            // Sent anyway, an end before the start comes back from the server with its field, named after the organization.
            var north = subscriptions.Subscriptions.AvailableSubscriptions.Single(s => s.OrgCode == "NORTH");
            north.StartDate = today.AddDays(3).ToDateString();
            north.EndDate = today.AddDays(1).ToDateString();
            // Sent without the local check, the refusal returns false. The dialog's title is the
            // field the server names.
            Assert.False(await subscriptions.AddUpdateOrganizationSubscriptionsAsync(new List<OrgSubscription> { north }, ScreenType.Add));
            Assert.Equal("EndDate", Screen.Dialogs.Last().Title);
            Assert.StartsWith("[North Campus]", Screen.Dialogs.Last().Message);

            // Removed meanwhile on another device: the server's answer shows.
            north.EndDate = strings.none;
            // With no end date, the same subscription is accepted.
            Assert.True(await subscriptions.AddUpdateOrganizationSubscriptionsAsync(new List<OrgSubscription> { north }, ScreenType.Add));
            var here = await OpenSubscriptionsAsync();
            // Two independent view models of the same account stand for two devices.
            var elsewhere = await OpenSubscriptionsAsync();
            Assert.True(await elsewhere.RemoveSubscriptionsAsync(elsewhere.Subscriptions.ActiveSubscriptions.Single(), () => { }));
            // Removing what the other one already removed fails and shows a dialog titled
            // delete_subscription_title.
            Assert.False(await here.RemoveSubscriptionsAsync(here.Subscriptions.ActiveSubscriptions.Single(), () => { }));
            Assert.Equal(strings.delete_subscription_title, Screen.Dialogs.Last().Title);
        }

        [Fact]
        public async Task AnOrganizationWithoutSubscriptionsSaysSo()
        {
            await Session.ConnectNewUserAsync("NORTH");
            var fetched = false;
            var subscriptions = Screen.Attach(new SubscriptionsViewModel(OrganizationConnection.Instance, () => fetched = true));

            await subscriptions.GetSubscriptionsAsync();

            // For an organization without subscriptions, the fetched callback is never called.
            Assert.False(fetched);
            Assert.Equal(strings.subscription_not_supported, Screen.Dialogs.Last().Title);
        }

        // The subscriptions screen: its view model fetches the lists when the screen opens.
        private static async Task<SubscriptionsViewModel> OpenSubscriptionsAsync()
        {
            // The screen's fetched callback runs only on a successful fetch, so asserting it makes
            // a failed fetch fail here rather than in the caller's later asserts.
            var fetched = false;
            var subscriptions = Screen.Attach(new SubscriptionsViewModel(OrganizationConnection.Instance, () => fetched = true));
            await subscriptions.GetSubscriptionsAsync();
            Assert.True(fetched);
            return subscriptions;
        }
    }
}
