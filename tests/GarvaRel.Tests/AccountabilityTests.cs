using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Event;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.AO;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Res;
using Xunit;

namespace GarvaRel.Tests
{
    // A responder replies to an accountability event with a status; its accountability officer sees the status
    // summary and the users per status, opens a user and updates the user's status. Event 7001 of NORTH in data.json.
    public class AccountabilityTests : IDisposable
    {
        /// <summary>
        /// Org and EventId name the organization and accountability event that every test and
        /// helper uses; FindEvent matches EventId against the event's RemoteId.
        /// </summary>
        private const string Org = "NORTH";
        private const string EventId = "7001";

        /// <summary>
        /// Every summary view model made by Summary is kept here so that Dispose can cancel its
        /// request once the test ends.
        /// </summary>
        private readonly List<APIAOUserSummaryViewModel> summaries = new List<APIAOUserSummaryViewModel>();
        /// <summary>
        /// Collects each Error the summary and user-detail view models report through their error
        /// callback; the tests expect it to be empty or to hold exactly the expected error.
        /// </summary>
        private readonly List<Error> errors = new List<Error>();

        /// <summary>
        /// Runs after each test: it cancels the summaries' requests and clears the OAuth username,
        /// so the next test starts without an officer identity.
        /// </summary>
        public void Dispose()
        {
            summaries.ForEach(s => s.CancelRequest());
            StandInEnvironment.OAuthUsername = null;
        }

        [Fact]
        public async Task AResponderReplyMovesTheOfficersCountsAndTheOfficersUpdateShowsInTheUsersDetail()
        {
            await Session.ConnectNewUserAsync(Org);
            // The responder's configuration is saved before ConnectOfficerAsync connects a second
            // new user, because the connection then holds the officer's configuration and the test
            // later reconnects to each in turn.
            var responderOrg = OrganizationConnection.Instance.Configuration;
            var responder = AlertSession.CurrentUser;
            var account = await ConnectOfficerAsync();
            var officerOrg = OrganizationConnection.Instance.Configuration;

            var home = AlertSession.OpenHome();
            home.RefreshEvents(() => { }, () => { });
            // The officer's home lists two entries of the same event, one whose target is "usr"
            // and one whose target is "opr"; both must arrive before the pager is used.
            var usr = await AlertSession.WaitForAsync(home, list => FindEvent(list, "usr"));
            var opr = await AlertSession.WaitForAsync(home, list => FindEvent(list, "opr"));
            home.OnPause();
            var (shown, api) = await AlertSession.WaitForCallbackAsync<(IEvent, bool)>(load =>
            {
                // The pager opens on the "usr" entry and steps in whichever direction is enabled;
                // the loaded neighbour must be the "opr" entry, and the availability flag it
                // reports is passed on to the data-source factory.
                var pager = Screen.Attach(new EventDetailViewModel(() => { }, (ev, available) => load((ev, available)), usr.Id, usr.Type));
                if (pager.IsDownButtonEnabled) pager.GetNextEvent(); else pager.GetPrevEvent();
            }, "the officer's event");
            Assert.Same(opr, shown);
            var details = Screen.Attach(new PersonnelAccountabilityDetailsViewModel(opr, a => { }, () => { }, () => { }, () => { }));
            // The "opr" event's rows must hold exactly one button, labelled with the upper-cased
            // update-users-status text, and the details screen's reply text must match it.
            var button = EventDetailsDataSourceFactory.DataSourceFactory(shown, api).Rows.OfType<EventButtonCellViewModel>().Single();
            Assert.Equal(strings.update_users_status.ToUpperInvariant(), button.ButtonLabel);
            Assert.Equal(button.ButtonLabel, details.ReplyButtonText);
            Assert.True(await AlertSession.WaitForCallbackAsync<bool>(opened =>
            {
                // The button's navigation is replaced so that a click launches the user list; the
                // wait ends with true on success and false on error, and only true passes.
                button.NavigateToNextScreen = () => details.LaunchUserList(() => opened(true), e => opened(false));
                button.ClickAction();
            }, "the users list"));
            var summary = Summary();
            // Index -1 is passed with the details' own org code, event id and ended flag; the
            // counts per status, plus ALL, are recorded before the reply.
            await summary.RefreshAsync(details.PAEventOrgCode, details.GetPAEventID, -1, details.IsPaOfficerEventEnded);
            var before = Counts(summary);

            await OrganizationConnection.DisconnectAsync();
            // Reconnecting with the responder's saved configuration makes the reply go out as the
            // responder.
            await OrganizationConnection.ConnectAsync(responderOrg);
            var (replied, paEvent) = await ReplyAsync("I am safe");
            Assert.Equal(strings.update_status, replied.ReplyButtonText);
            Assert.True(paEvent.HasReplied);
            Assert.Equal(string.Format(strings.related_messages_format, 2), replied.RelatedMessages); // the event and its reminder

            await OrganizationConnection.DisconnectAsync();
            // Back to the officer's configuration; this refresh passes Org and EventId directly.
            await OrganizationConnection.ConnectAsync(officerOrg);
            await summary.RefreshAsync(Org, EventId, -1, false);
            var after = Counts(summary);
            // The reply moves exactly one user from NO_RESPONSE to SAFE and keeps the total, e.g.
            // SAFE 3 to 4, NO_RESPONSE 10 to 9, ALL 20 to 20.
            Assert.Equal(before["SAFE"] + 1, after["SAFE"]);
            Assert.Equal(before["NO_RESPONSE"] - 1, after["NO_RESPONSE"]);
            Assert.Equal(before["ALL"], after["ALL"]);
            // The index of SAFE in the summary list, rather than -1, narrows the user list to that
            // status, so TotalRecords must equal the SAFE count.
            await summary.RefreshAsync(Org, EventId, summary.eventSummaryModel.eventSummaryList.FindIndex(s => s.CommonName == "SAFE"), false);
            var listed = summary.eventUserListModel.UserList.Single(u => u.UserId == responder.Email);
            // The newest history entry of the responder's row names the responder's e-mail as its
            // updater.
            Assert.Equal(responder.Email, listed.EventUserStatusHistory.First().UpdatedByAO.AOUserID);
            Assert.Equal(after["SAFE"], summary.eventUserListModel.TotalRecords);

            var user = Screen.Attach(new APIAOUserDetailViewModel(() => { }, () => { }, errors.Add));
            // The user's devices are loaded first; GetAvailableDeviceInformation then gives device
            // labels mapped to their values.
            await user.GetAOOrgDevicesAsync(Org, EventId, "mlopez");
            Assert.Equal(new Dictionary<string, string> { { "Email - Work", "maria.lopez@north.garvarel.test" }, { "Work number", "+1 555 0101" } },
                         user.GetAvailableDeviceInformation());
            Assert.True(await user.UpdateUserStatus(Org, EventId, "mlopez", "NOT_ON_CAMPUS", "Working from home today"));
            // Reloading after the update must show the new status and comment, attributed to the
            // officer's IWS username, with SAFE right behind the new status in the history.
            await user.GetAOOrgDevicesAsync(Org, EventId, "mlopez");
            var status = user.userDetailModel.EventUserStatus;
            Assert.Equal(("NOT_ON_CAMPUS", "Working from home today", account.Username), (status.CommonName, status.Comments, status.UpdatedByAO.AOUserID));
            Assert.Equal(new[] { "NOT_ON_CAMPUS", "SAFE" }, user.userDetailModel.EventUserStatusHistory.Select(h => h.CommonName).Take(2));
            Assert.NotEqual("", user.TimeStamp);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task TheOfficerPagesThroughAllUsersAndALongCommentIsCut()
        {
            await ConnectOfficerAsync();
            // A short random tag keeps the login ids added here distinct from those any other run
            // adds.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            // Two full pages plus five users are added, so fetching every user takes at least
            // three pages; e.g. a page size of 50 gives 105 users.
            for (int i = 0; i < 2 * StandInServer.EventUsersPageSize + 5; i++)
            {
                App.Server.AddAccountabilityUser(Org, new AccountabilityUser { LoginId = $"p{tag}{i:000}", FirstName = "Page", LastName = "User " + i });
            }

            var summary = Summary();
            await summary.RefreshAsync(Org, EventId, -1, false);

            // After paging, each user shows once: the count of distinct user ids and TotalRecords
            // both equal the summary's user count.
            Assert.Equal(summary.eventSummaryModel.UsersCount, summary.eventUserListModel.UserList.Select(u => u.UserId).Distinct().Count());
            Assert.Equal(summary.eventSummaryModel.UsersCount, summary.eventUserListModel.TotalRecords);
            var user = Screen.Attach(new APIAOUserDetailViewModel(() => { }, () => { }, errors.Add));
            // A 600-character comment is stored shortened to CommentMaxLength minus one characters
            // plus "...", e.g. a maximum of 500 gives 499 x's and the ellipsis.
            Assert.True(await user.UpdateUserStatus(Org, EventId, $"p{tag}000", "SAFE", new string('x', 600)));
            await user.GetAOOrgDevicesAsync(Org, EventId, $"p{tag}000");
            Assert.Equal(new string('x', user.CommentMaxLength - 1) + "...", user.userDetailModel.EventUserStatus.Comments);
        }

        [Fact]
        public async Task AnOperatorWhoIsNotTheEventsOfficerGetsTheErrorAndNoSummary()
        {
            // The IWS account is created, but it is not made the event's officer.
            await ConnectOfficerAsync(officer: false);

            var summary = Summary();
            await summary.RefreshAsync(Org, EventId, -1, false);

            Assert.Equal(new[] { Error.IWSAPIErrorForbidden }, errors);
            Assert.Null(summary.eventSummaryModel);
        }

        // A new user of the organization whose e-mail address becomes an IWS account and, unless not, an officer of the event.
        private static async Task<IwsAccount> ConnectOfficerAsync(bool officer = true)
        {
            await Session.ConnectNewUserAsync(Org);
            var email = AlertSession.CurrentUser.Email;
            var account = App.Server.AddIwsAccount(Org, email, "ao-" + email.Substring(0, email.IndexOf('@')));
            if (officer)
            {
                App.Server.AddAccountabilityOfficer(Org, EventId, account.Username);
            }
            // The OAuth username is set to the new account; Dispose clears it again.
            StandInEnvironment.OAuthUsername = account.Username;
            return account;
        }

        // The responder opens the event from home and picks the response.
        private static async Task<(PersonnelAccountabilityDetailsViewModel, PersonnelAccountabilityEvent)> ReplyAsync(string response)
        {
            var home = AlertSession.OpenHome();
            var ev = await AlertSession.WaitForAsync(home, list => FindEvent(list, "usr"));
            home.OnPause();
            PersonnelAccountabilityDetailsViewModel details = null;
            await AlertSession.WaitForCallbackAsync<bool>(done =>
            {
                // The popup callback selects the response whose Text equals the requested one, and
                // the wait ends when the third callback runs; details is assigned before any
                // callback can refer to it.
                details = Screen.Attach(new PersonnelAccountabilityDetailsViewModel(ev,
                    alert => details.ResponseOptionSelected(alert.Responses.First(r => r.Text == response)), () => { }, () => done(true), () => { }));
                // ReplyClicked is called only after OnCreate has run on the attached screen.
                details.OnCreate();
                details.ReplyClicked();
            }, "the reply");
            return (details, ev);
        }

        private static PersonnelAccountabilityEvent FindEvent(List<IEvent> list, string target)
        {
            // Gives the first accountability event for EventId with the given target, or null
            // while no such event is in the list.
            return list.OfType<PersonnelAccountabilityEvent>()
                .FirstOrDefault(e => e.PersonnelAccountabilityInfo.RemoteId == EventId && e.PersonnelAccountabilityInfo.Target == target);
        }

        private APIAOUserSummaryViewModel Summary()
        {
            // The summary is attached to the screen and recorded in summaries; its errors go to
            // the shared errors list.
            var summary = Screen.Attach(new APIAOUserSummaryViewModel(() => { }, () => { }, () => { }, errors.Add));
            summaries.Add(summary);
            return summary;
        }

        private static Dictionary<string, int> Counts(APIAOUserSummaryViewModel summary)
        {
            // Maps each status CommonName to its UsersCount and adds the overall count under ALL;
            // a repeated CommonName would make ToDictionary throw.
            var counts = summary.eventSummaryModel.eventSummaryList.ToDictionary(s => s.CommonName, s => s.UsersCount);
            counts["ALL"] = summary.eventSummaryModel.UsersCount;
            return counts;
        }
    }
}
