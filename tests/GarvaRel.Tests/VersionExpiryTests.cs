using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using Xunit;
using strings = Res.strings;

namespace GarvaRel.Tests
{
    public class VersionExpiryTests
    {
        private static string Version => Settings.Instance.VersionAndBuild;

        private static HomeViewModel OpenHome()
        {
            // A home screen with no-op navigation, opened with OnCreate then OnResume, as the
            // platform opens it.
            var home = Screen.Attach(new HomeViewModel(() => { }, (ev, api) => { }, () => { }, () => { }, () => { }));
            home.OnCreate();
            home.OnResume();
            return home;
        }

        private static void CloseHome(HomeViewModel home)
        {
            home.OnPause();
            // Pausing and stopping the expiry listener together leave this home reacting to no
            // later poll.
            home.StopListeningToVersionExpiery();
        }

        // Any GET to the PSS carries the server's verdict on the app version; here the configuration poll, answered
        // until the version has expired and refused from then on.
        private static async Task<List<IDialogModel>> PollAsync(string expectedTitle = null)
        {
            int before;
            // Screen.Dialogs is read under its lock everywhere in these tests, as in Session.
            lock (Screen.Dialogs) before = Screen.Dialogs.Count;
            var refused = Error.Ok;
            try
            {
                await OrganizationConnection.Instance.RefreshConfigurationAsync();
            }
            catch (RemoteReturnedNotOkException e)
            {
                refused = e.Error;
            }
            // Only an expired version makes the refresh throw, with ApplicationExpired. Every
            // other poll must succeed.
            Assert.Equal(expectedTitle == strings.version_expired_title ? Error.ApplicationExpired : Error.Ok, refused);
            // With no title expected, it waits 0.5 s and returns whatever appeared, to prove a
            // dialog does not show. Otherwise it waits up to 30 s for that title. It returns all
            // new dialogs, not only the matching ones.
            var deadline = DateTime.UtcNow.AddSeconds(expectedTitle == null ? 0.5 : 30);
            while (true)
            {
                List<IDialogModel> shown;
                lock (Screen.Dialogs) shown = Screen.Dialogs.Skip(before).ToList();
                if ((expectedTitle != null && shown.Any(d => d.Title == expectedTitle)) || DateTime.UtcNow > deadline)
                {
                    return shown;
                }
                await Task.Delay(50);
            }
        }

        private static async Task WithExpiryAsync(Func<Task> test)
        {
            await Session.ConnectNewUserAsync();
            // MinValue means no reminder is pending, so nothing suppresses the first warning.
            Settings.Instance.VersionExpiryRemindMeDate = DateTime.MinValue;
            var answer = Screen.Answer;
            var openStore = PlatformActions.OpenStore;
            var terminate = PlatformActions.TerminateApplication;
            try
            {
                await test();
            }
            finally
            {
                // Clears the expiry on the server and resets the static ExpirationDate to
                // MaxValue, so no other test inherits an expiry.
                App.Server.SetVersionExpiry(Version, null);
                HomeViewModel.ExpirationDate = DateTime.MaxValue;
                Screen.Answer = answer;
                PlatformActions.OpenStore = openStore;
                PlatformActions.TerminateApplication = terminate;
            }
        }

        [Fact]
        public Task HomeWarnsOfExpiryRemindsADayLaterAndSendsAnExpiredAppToTheStore()
        {
            return WithExpiryAsync(async () =>
            {
                var home = AlertSession.OpenHome();
                var outside = new List<string>();
                PlatformActions.OpenStore = () => outside.Add("store");
                PlatformActions.TerminateApplication = () => outside.Add("closed");
                // 30 days ahead is near enough to warn; the other test shows that 90 days is not.
                var expiry = DateTime.UtcNow.Date.AddDays(30);
                App.Server.SetVersionExpiry(Version, expiry);

                // The code's dialogs count buttons from the last label: 0 is "remind me later".
                Screen.Answer = dialog => 0;
                var warning = (await PollAsync(strings.expiration_alert_title)).First(d => d.Title == strings.expiration_alert_title);
                Assert.Equal(string.Format(strings.expiration_alert_message, DiContainer.Default.Resolve<ILocalize>().FormatUtcDate(expiry)), warning.Message);
                Assert.Equal(new[] { strings.expiration_alert_upgrade_label, strings.expiration_alert_remind_me_later_label }, warning.ButtonLabels);
                // Remind me later sets the reminder about a day from now, in local time.
                Assert.InRange(Settings.Instance.VersionExpiryRemindMeDate, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));
                Assert.Empty(outside);

                // Reminded later: not again today.
                Assert.DoesNotContain((await PollAsync()), d => d.Title == strings.expiration_alert_title);

                // Until the day, the version keeps working: its alerts arrive.
                await AlertSession.WaitForAlertAsync(home, AlertSession.Publish("Before the day").Title);

                // Expired: upgrade is the only way on, whatever the reminder; closing the dialog closes the app.
                App.Server.SetVersionExpiry(Version, DateTime.UtcNow.Date.AddDays(-1));
                var expired = (await PollAsync(strings.version_expired_title)).First(d => d.Title == strings.version_expired_title);
                // With one label, answer 0 now presses upgrade, so the store opens although
                // Screen.Answer is unchanged.
                Assert.Equal(new[] { strings.expiration_alert_upgrade_label }, expired.ButtonLabels);
                Assert.Equal("store", outside.Last());
                // The close icon on the expired dialog terminates the app.
                Screen.Answer = dialog => DialogModel.CloseIconPressed;
                await PollAsync(strings.version_expired_title);
                Assert.Equal("closed", outside.Last());
                CloseHome(home);
            });
        }

        [Fact]
        public Task AnExpiryFarAwayIsNotShownAndOneSeenWhileHomeIsHiddenShowsOnResume()
        {
            return WithExpiryAsync(async () =>
            {
                var home = OpenHome();
                App.Server.SetVersionExpiry(Version, DateTime.UtcNow.Date.AddDays(90));
                // An expiry 90 days away brings no warning.
                Assert.DoesNotContain((await PollAsync()), d => d.Title == strings.expiration_alert_title);

                // Home in the background keeps the day for when it comes back.
                home.OnPause();
                var expiry = DateTime.UtcNow.Date.AddDays(10);
                App.Server.SetVersionExpiry(Version, expiry);
                await PollAsync();
                // While home is paused, the poll only stores the expiry in the static
                // ExpirationDate and shows nothing.
                Assert.Equal(expiry, HomeViewModel.ExpirationDate);
                // Clearing the server's expiry and the reminder means the dialog on resume can
                // only come from the stored date.
                App.Server.SetVersionExpiry(Version, null);
                Settings.Instance.VersionExpiryRemindMeDate = DateTime.MinValue;

                int before;
                lock (Screen.Dialogs) before = Screen.Dialogs.Count;
                home.OnResume();
                // The resume shows its dialog asynchronously; 200 ms is left for it to appear.
                await Task.Delay(200);
                lock (Screen.Dialogs) Assert.Contains(Screen.Dialogs.Skip(before), d => d.Title == strings.expiration_alert_title);
                CloseHome(home);
            });
        }
    }
}
