/*
 * Runs publishing end to end against App.Server. An operator registers and gets a publish service,
 * builds an alert through the template, targeting, distribution list and device view models, and
 * confirms it. A staff user of the same organization receives the alert on Home and answers, and
 * the operator then reads the summary. On GARVA the menu's sign-in yields a PublishingAPIService;
 * on LEGACY the operator logs in with a password for a PublishingSDKService, and GetPublishService
 * returns null until then. The facts switch between the staff and operator connections with
 * ConnectAsync, so the operator's must be connected again before reading the summary. Helpers wait
 * on callbacks with Timeout and report the last dialog shown when they fail.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.Iws;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.DialogViewModels;
using GarvaRel.Shared.ViewModel.PublishAlert;
using GarvaRel.Shared.ViewModel.Reporting;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Newtonsoft.Json;
using Xunit;
using Organization = GarvaRel.Shared.Model.Organization;

namespace GarvaRel.Tests
{
    // An operator publishes an alert from a template to a distribution list, a user of the list receives it
    // on Home and responds, and the operator's summary of the published alert shows the response; on a new IWS server
    // (REST API, GARVA) and on an older one (SDK listener, LEGACY).
    public class PublishingTests
    {
        /// <summary>
        /// Upper bound for each callback and dialog wait in this class.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task OnANewServerTheOperatorPublishesThroughTheApiAndSeesTheUsersResponse()
        {
            // The staff user registers first; the recipients checked later include them.
            var staff = await Session.ConnectNewUserAsync("GARVA");
            var (operatorOrg, account) = await ConnectNewOperatorAsync("GARVA");
            StandInEnvironment.OAuthUsername = account.Username;

            var opened = new TaskCompletionSource<Error>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Null navigation callbacks are enough, since only PublishingButtonClick's own
            // callbacks are used.
            var menu = Screen.Attach(new NavigationMenuViewModel(null, null, null, null, null, null, null, null, null, null, null, null, null, null, null));
            menu.PublishingButtonClick("GARVA", () => opened.TrySetResult(Error.IWSAPIAuthenticationSuccess), e => opened.TrySetResult(e));
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await WithTimeout(opened.Task));
            // On GARVA the sign-in yields the REST API service.
            Assert.IsType<PublishingAPIService>(await OrganizationConnection.Instance.GetPublishService());

            // Replaces the template's Fire wardens list with All staff and sets a new title.
            var published = await PublishAsync("Building evacuation", "Fire wardens", "All staff", "Evacuate building A now");
            Assert.Equal(UserEventStatus.Completed, published.Status);
            Assert.True(published.IsReportingApiSupported());

            await RespondOnHomeAsync(staff, "Evacuate building A now", "I am safe");

            // The operator's connection is restored before reading the summary. The counts are
            // strings: one responder, and a targeted count equal to the server's recipient count.
            await OrganizationConnection.ConnectAsync(operatorOrg);
            var summary = await SummaryAsync(published);
            Assert.Equal("1", summary.RespondedCount);
            Assert.Equal(1, summary.ResponsesList.Single(r => r.Text == "I am safe").Count);
            Assert.Equal(0, summary.ResponsesList.Single(r => r.Text == "I need help").Count);
            var recipients = App.Server.PublishedAlerts.Single(p => p.Auid == published.Auid).Recipients;
            Assert.Contains(recipients, u => u.UserId == staff.User.UserId);
            Assert.Equal(recipients.Count.ToString(), summary.TargetedCount);

            var users = Screen.Attach(new AlertSummaryUsersListViewModel(() => { }, () => { }, e => Assert.Fail(e.ToString())));
            await users.GetAlertSummaryUsersDetailsAsync(published.Auid, summary.ResponsesList.Single(r => r.Text == "I am safe").Id);
            // The title is the response text followed by its count in parentheses.
            Assert.Equal("I am safe (1)", users.ActionBarTitle);
            var responder = Assert.Single(users.GetUserList());
            // A search that matches nobody empties the working list.
            users.SearchString = "nobody";
            Assert.Empty(users.WorkingUserList);
            // The details screen takes the responder as JSON, and its single e-mail row holds the
            // staff user's verified address.
            var details = new AlertSummaryUserDetailsViewModel(JsonConvert.SerializeObject(responder));
            Assert.Equal(staff.VerifiedEmail.Email, Assert.Single(details.GetEmailDataFromItemSource()).Value);
        }

        [Fact]
        public async Task OnAnOlderServerTheOperatorLogsInAndPublishesThroughTheSdkListener()
        {
            var staff = await Session.ConnectNewUserAsync("LEGACY");
            var (operatorOrg, account) = await ConnectNewOperatorAsync("LEGACY", "s3cret");
            StandInEnvironment.OAuthUsername = account.Username;
            // On LEGACY there is no publish service before the password login.
            Assert.Null(await OrganizationConnection.Instance.GetPublishService());

            await LogInAsync("s3cret");
            Assert.IsType<PublishingSDKService>(await OrganizationConnection.Instance.GetPublishService());

            // The two responses replace the template's, so the summary lists exactly these, in
            // this order.
            var published = await PublishAsync("Gas leak", "Night shift", "Site crew", "Gas leak: leave now", "Left the site", "Need transport");
            Assert.Equal(UserEventStatus.Completed, published.Status);
            Assert.False(published.IsReportingApiSupported());

            await RespondOnHomeAsync(staff, "Gas leak: leave now", "Need transport");

            // The operator's session stays with the connection it was made in.
            await OrganizationConnection.ConnectAsync(operatorOrg);
            // After switching to the staff connection and back, opening the summary reports
            // IWSAPICancelled until the operator logs in again.
            Assert.Equal(Error.IWSAPICancelled, (await OpenSummaryAsync(published)).Item2);
            await LogInAsync("s3cret");
            var summary = await SummaryAsync(published);
            Assert.Equal("1", summary.RespondedCount);
            // Counts per response: only "Need transport" was chosen.
            Assert.Equal(new[] { ("Left the site", 0), ("Need transport", 1) }, summary.ResponsesList.Select(r => (r.Text, r.Count)));
            Assert.Equal(App.Server.PublishedAlerts.Single(p => p.Alert.AlertId == published.AlertId).Recipients.Count.ToString(), summary.TargetedCount);
        }

        [Fact]
        public async Task ThePublishScreenRefusesAShortOrLongTitleOrALongBodyAndAnUnknownTemplate()
        {
            var (_, account) = await ConnectNewOperatorAsync("GARVA");
            StandInEnvironment.OAuthUsername = account.Username;
            var home = 0;
            // home counts returns to Home; a refused publish must not return there.
            var publish = Screen.Attach(new BasePublishAlertViewModel("BUILDING-EVACUATION", () => { }, () => home++));
            await publish.GetTemplateDetailAsync();
            var template = publish.AlertContext.Scenario.AlertTemplate;
            var published = App.Server.PublishedAlerts.Count;

            // " Go " is refused as too short, a 101-character title as over the short-text limit
            // and a 4001-character body as over the long-text limit; each case expects the dialog
            // with that error's display message.
            foreach (var (title, body, error) in new[]
                     {
                         (" Go ", "", Error.PublishingShortTitle),
                         (new string('t', 101), "", Error.InfraShortTextMaximumLength),
                         ("Evacuate", new string('b', 4001), Error.InfraLongTextMaximumLength)
                     })
            {
                template.Title = title;
                template.Body = body;
                Assert.Equal(Errors.ByStatusCode(error).DisplayMessage, (await ShownAsync(() => publish.PublishAlertAsync())).Message);
            }
            Assert.Equal(0, home);
            // None of the refused attempts reached the server.
            Assert.Equal(published, App.Server.PublishedAlerts.Count);

            // 100 and 4000 characters are accepted, so together with the refusals of 101 and 4001
            // these are the largest lengths allowed.
            template.Title = new string('t', 100);
            template.Body = new string('b', 4000);
            await publish.PublishAlertAsync();
            Assert.Equal(1, home);
            Assert.Equal(template.Body, App.Server.PublishedAlerts.Last().Alert.Body);

            // An unknown template id shows the invalid-template dialog and goes Home without
            // calling the loaded callback.
            var unknown = Screen.Attach(new BasePublishAlertViewModel("NO-SUCH-TEMPLATE", () => Assert.Fail("loaded"), () => home++));
            Assert.Equal(Errors.ByStatusCode(Error.IWSAPIInvalidAlertTemplate).DisplayMessage, (await ShownAsync(() => unknown.GetTemplateDetailAsync())).Message);
            Assert.Equal(2, home);
        }

        [Fact]
        public async Task AnAlertWhoseDevicesLeaveOutTheAppIsPublishedButReachesNoPhone()
        {
            var (_, account) = await ConnectNewOperatorAsync("GARVA");
            StandInEnvironment.OAuthUsername = account.Username;
            var publish = Screen.Attach(new BasePublishAlertViewModel("BUILDING-EVACUATION", () => { }, () => { }));
            await publish.GetTemplateDetailAsync();
            var lists = Screen.Attach(new DistributionListViewModel(publish.AlertContext, () => { }));
            lists.Init();
            // All staff is targeted, so the alert has recipients.
            lists.SetState(publish.AlertContext.DistributionLists.Single(l => l.Name == "All staff"), TargetState.Targeted);
            lists.Update();
            var devices = Screen.Attach(new TargetDevicesViewModel(publish.AlertContext, () => { }));
            devices.Init();
            Assert.Contains(devices.TargetDevicesList.OfType<ListEntry>(), e => e.Name == "GarvaRel app");
            // Untargeting the app's device leaves the e-mail and siren devices; the alert is
            // published to recipients, but no delivery task is created for it.
            devices.UpdateWorkingDeviceDictionary("GARVAREL-APP", false);
            devices.UpdateTargetDevices();
            await publish.PublishAlertAsync();

            var published = App.Server.PublishedAlerts.Last();
            Assert.Equal(new[] { "EMAIL-WORK", "SIREN-CAMPUS" }, published.Devices.OrderBy(d => d));
            Assert.NotEmpty(published.Recipients);
            Assert.DoesNotContain(App.Server.DeliveryTasks, t => t.Alert == published.Alert);
        }

        [Fact]
        public async Task TheOlderServerRefusesAWrongPasswordAndAnExpiredSessionNeedsANewLogin()
        {
            var (_, account) = await ConnectNewOperatorAsync("LEGACY", "s3cret");
            var login = Screen.Attach(new OperatorLoginViewModel(() => Assert.Fail("logged in")));
            // A wrong password shows the invalid-password dialog, never calls the logged-in
            // callback and leaves no service.
            Assert.Equal(Errors.ByStatusCode(Error.PublishingInvalidPassword).DisplayMessage,
                         (await ShownAsync(() => { login.PasswordEntered("secret"); return Task.CompletedTask; })).Message);
            Assert.Null(await OrganizationConnection.Instance.GetPublishService());

            await LogInAsync("s3cret");
            // With the server's SDK session expired, the next call fails with
            // PublishingSessionExpired and the connection drops its service, so another login is
            // needed.
            App.Server.ExpireSdkSessions("LEGACY", account.Username);
            var templates = await (await OrganizationConnection.Instance.GetPublishService()).GetMobileTemplatesAsync(e => Task.FromResult(true));
            Assert.Equal(Error.PublishingSessionExpired, templates.ErrorStatusCode);
            Assert.Null(await OrganizationConnection.Instance.GetPublishService());
        }

        // The older server's operator login screen: the operator's password for the SDK listener.
        private static async Task LogInAsync(string password)
        {
            var loggedIn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var login = Screen.Attach(new OperatorLoginViewModel(() => loggedIn.TrySetResult(true)));
            // The login screen comes filled with the user's operator name; only the password is
            // entered.
            Assert.Equal(OrganizationConnection.Instance.User.OperatorUserName, login.OperatorUserName);
            login.PasswordEntered(password);
            await WithTimeout(loggedIn.Task);
        }

        // A new operator of the organization (an IWS account for a new address) registers and is connected.
        private static async Task<(Organization, IwsAccount)> ConnectNewOperatorAsync(string orgCode, string password = null)
        {
            var email = Session.NewEmail(orgCode);
            var account = App.Server.AddIwsAccount(orgCode, email);
            // Set before registering; LEGACY facts pass the password the login screen must later
            // be given.
            account.Password = password;
            await Session.ConnectNewUserAsync(orgCode, email);
            Assert.True(OrganizationConnection.Instance.User.IsOperator);
            return (OrganizationConnection.Instance.Configuration, account);
        }

        // The publishing screens: the template from the service's list, a new title (and responses, if given), the
        // template's list replaced by another, the template's devices, confirmed. Returns the publish event Home shows.
        private static async Task<PublishEvent> PublishAsync(string templateName, string templateList, string list, string title, params string[] responses)
        {
            var templates = await (await OrganizationConnection.Instance.GetPublishService()).GetMobileTemplatesAsync(e => Task.FromResult(true));
            // The template is found by name in the service's list and opened by its id.
            var template = templates.Result.Single(t => t.Name == templateName);

            var home = 0;
            var publish = Screen.Attach(new BasePublishAlertViewModel(template.Id, () => { }, () => home++));
            await publish.GetTemplateDetailAsync();
            // home stays 0 while loading; a non-zero value means the screen went Home on an error,
            // and the message shows the last dialog.
            Assert.True(home == 0, LastDialog());
            publish.AlertContext.Scenario.AlertTemplate.Title = title;
            // Given responses replace the template's through TempResponseList and
            // UpdateResponseList.
            if (responses.Length > 0)
            {
                publish.TempResponseList = responses.Select(r => new GarvaRel.Shared.Network.DataTransfer.Iws.ResponseOption { ResponseText = r }).ToList();
                publish.UpdateResponseList();
            }

            var targeting = Screen.Attach(new TargetingViewModel(publish.AlertContext, () => home++));
            // Before any change, the targeting screen lists one row with one target, the
            // template's list.
            Assert.Equal(1, ((DetailedTargetingRowViewModel)targeting.CellsList.Single()).Targeted);
            var lists = Screen.Attach(new DistributionListViewModel(publish.AlertContext, () => { }));
            lists.Init();
            // The search is the list name's first three letters in lower case, so "All staff"
            // searches "all", and it must match exactly one entry.
            lists.SearchString = list.Substring(0, 3).ToLower();
            var entry = lists.WorkingDistributionList.OfType<ListEntry>().Single();
            Assert.Equal(list, entry.Name);
            lists.Select(entry);
            Assert.True(lists.IsSelected(entry));
            lists.SetState(entry.target, TargetState.Targeted);
            lists.Deselect();
            // The template's own list is untargeted so only the chosen list remains; Update and
            // UpdateDistributionLists write the choice back to the alert context.
            lists.SetState(publish.AlertContext.DistributionLists.Single(l => l.Name == templateList), TargetState.None);
            lists.Update();
            publish.UpdateDistributionLists();

            var devices = Screen.Attach(new TargetDevicesViewModel(publish.AlertContext, () => { }));
            devices.Init();
            Assert.True(devices.IsAnyDeviceTargetted());
            devices.UpdateTargetDevices();

            // The confirmation's publish button starts the publish; the task it returns is kept
            // and awaited.
            Task publishing = null;
            var confirmation = new PublishAlertConfirmationDialogViewModel(title, () => publishing = publish.PublishAlertAsync());
            Assert.Equal(Res.strings.publish, confirmation.RightButtonText);
            confirmation.RightButtonAction();
            await publishing;
            Assert.True(home == 1, LastDialog());
            // Found by the new title; two events with this title would fail Single.
            return OrganizationConnection.Instance.Events.All.OfType<PublishEvent>().Single(e => e.Title == title);
        }

        // The user's Home receives the alert on its next poll; the user replies with the response (and the phone's position).
        private static async Task RespondOnHomeAsync(Organization user, string title, string response)
        {
            // The phone's position is replaced for the reply and put back at the end.
            var position = StandInGeolocator.CurrentPosition;
            StandInGeolocator.CurrentPosition = new Plugin.Geolocator.Abstractions.Position { Latitude = 52.3705, Longitude = 4.896, Accuracy = 10 };
            await OrganizationConnection.ConnectAsync(user);
            var received = new TaskCompletionSource<Alert>(TaskCreationOptions.RunContinuationsAsynchronously);
            HomeViewModel home = null;
            // The event-list callback looks for the alert by title on each update; home is read
            // through the captured variable, which is null until Attach returns, hence the null
            // check.
            home = Screen.Attach(new HomeViewModel(() =>
            {
                var alert = home?.GetEventList().OfType<Alert>().FirstOrDefault(a => a.Title == title);
                if (alert != null)
                {
                    received.TrySetResult(alert);
                }
            }, (e, b) => { }, () => { }, () => { }, () => { }));
            home.OnCreate();
            home.OnResume();
            var alert = await WithTimeout(received.Task);

            var replied = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            AlertDetailsViewModel detail = null;
            // The details screen's callback picks the named response, and ReplyClicked sends it;
            // the reply callback then settles replied.
            detail = Screen.Attach(new AlertDetailsViewModel(alert, a => detail.ResponseOptionSelected(a.Responses.Single(r => r.Text == response)),
                                                              () => { }, () => replied.TrySetResult(true), () => { }));
            detail.OnCreate();
            detail.ReplyClicked();
            await WithTimeout(replied.Task);
            StandInGeolocator.CurrentPosition = position;
        }

        // The published alert's detail screen, its summary loaded.
        private static async Task<PublishAlertDetailViewModel> SummaryAsync(PublishEvent published)
        {
            var (summary, error) = await OpenSummaryAsync(published);
            Assert.True(error == Error.Ok, error + " " + LastDialog());
            return summary;
        }

        private static async Task<(PublishAlertDetailViewModel, Error)> OpenSummaryAsync(PublishEvent published)
        {
            // error stays Ok unless the screen's error callback fires while it loads; Cancel is
            // called once loading is done.
            var error = Error.Ok;
            var summary = Screen.Attach(new PublishAlertDetailViewModel(published, () => { }, e => error = e, () => { }, () => { }, () => { }));
            await summary.GetInitAsync();
            summary.Cancel();
            return (summary, error);
        }

        // The one dialog an action shows, once it has shown it.
        private static async Task<IDialogModel> ShownAsync(Func<Task> action)
        {
            // Counts dialogs before the action, then polls every 20 ms until a new one appears or
            // Timeout passes. Single fails if none or more than one were shown, and the lock is
            // the same one LastDialog takes on the list.
            var before = Screen.Dialogs.Count;
            await action();
            var deadline = DateTime.UtcNow + Timeout;
            while (Screen.Dialogs.Count == before && DateTime.UtcNow < deadline)
            {
                await Task.Delay(20);
            }
            lock (Screen.Dialogs)
            {
                return Assert.Single(Screen.Dialogs.Skip(before));
            }
        }

        private static async Task<T> WithTimeout<T>(Task<T> task)
        {
            // Fails with the last dialog's text if the task has not finished within Timeout;
            // awaiting the finished task rethrows its exception.
            Assert.True(await Task.WhenAny(task, Task.Delay(Timeout)) == task, "Timed out. " + LastDialog());
            return await task;
        }

        private static string LastDialog()
        {
            // Describes the most recent dialog for failure messages, or says that none was shown.
            lock (Screen.Dialogs)
            {
                var last = Screen.Dialogs.LastOrDefault();
                return last == null ? "No dialog shown." : "Last dialog: " + last.Title + ": " + last.Message;
            }
        }
    }
}
