/*
 * Drives the registration view models against App.Server and checks the connection, settings and
 * mail that result. Each test builds its starting state through Session or App.Start and attaches
 * view models with Screen.Attach. It then reads what they showed from the dialogs collected in
 * Screen.Dialogs. Shown and ShownAsync pick out the dialogs one action added by counting
 * Screen.Dialogs before the action and skipping that many after it. Until polls a condition every
 * 50 ms for up to 10 s and can run an action such as VerifyNow between checks, so work the app
 * does in the background can finish before the asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using Res;
using Xunit;

namespace GarvaRel.Tests
{
    // First-time registration, e-mail verification, organization code, adding an organization or e-mail.
    public class RegistrationTests
    {
        [Fact]
        public async Task ANewUserRegistersByEmailAndIsConnectedToTheOrganizationOfHisDomain()
        {
            // The asserts below expect a new address in the test domain to end up connected to
            // GARVA with five event categories.
            var org = await Session.ConnectNewUserAsync();

            var email = org.VerifiedEmail.Email;
            Assert.EndsWith("@garvarel.test", email);
            // The verification mail must be in the server's outbox for this address.
            Assert.Contains(App.Server.Outbox, m => m.To == email);
            Assert.Equal("GARVA", org.Code);
            Assert.Equal("GarvaRel Test Organization", org.Name);
            Assert.Same(org, OrganizationConnection.Instance.Configuration);
            Assert.Equal(org.Id, Settings.Instance.ActiveOrganizationId);
            // Once registration has finished, no address may remain pending verification in
            // settings.
            Assert.Null(Settings.Instance.EmailUnderVerification);
            Assert.True(File.Exists(org.Icon.FullFileName));
            Assert.Equal(5, OrganizationConnection.Instance.EventCategories.All.Count);
        }

        [Fact]
        public async Task FirstTimeRegistrationChecksTheAddressAndServerUrlBeforeSendingMail()
        {
            App.Start();
            var mails = App.Server.Outbox.Count;
            // Every callback does nothing, because only the dialogs shown and the unchanged outbox
            // are checked.
            var viewModel = Screen.Attach(new FirstTimeRegistrationViewModel(null, () => { }, e => { }, e => { }));
            // 250 characters before the 14-character domain give a 264-character address that must
            // be rejected as too long.
            var tooLong = new string('a', 250) + "@garvarel.test";
            try
            {
                // The address and URL are valid here, so going offline alone must produce
                // CannotConnect; the finally turns connectivity back on so later checks and tests
                // are not left offline.
                StandInConnectivity.Connected = false;
                AssertShows(Error.CannotConnect, () => viewModel.StartRegistration("someone@garvarel.test", App.ServerUrl));
            }
            finally
            {
                StandInConnectivity.Connected = true;
            }
            AssertShows(Error.RegistrationEmailEmpty, () => viewModel.StartRegistration("  ", App.ServerUrl));
            AssertShows(Error.PSSEmailTooLong, () => viewModel.StartRegistration(tooLong, App.ServerUrl));
            // An address whose domain has no dot counts as invalid.
            AssertShows(Error.RegistrationEmailInvalid, () => viewModel.StartRegistration("someone@garvarel", App.ServerUrl));
            // The URL lacks the colon after http; its message carries extra text after " [", so
            // only the part before that is compared with the resource text.
            var malformed = Shown(() => viewModel.StartRegistration("someone@garvarel.test", "http//no host"));

            Assert.Equal(errors.pss_url_malformed, Assert.Single(malformed).Message.Split(" [")[0]);
            // None of the rejected attempts may send mail or replace the stored server URL.
            Assert.Equal(mails, App.Server.Outbox.Count);
            Assert.Equal(App.ServerUrl, Settings.Instance.PssUrl);
        }

        [Fact]
        public async Task VerificationWaitsUntilTheMailedLinkIsOpened()
        {
            // Starting disconnected makes the Configuration check below reflect this verification
            // rather than an earlier session.
            await OrganizationConnection.DisconnectAsync();
            var email = Session.NewEmail();
            await Session.SendVerificationMailAsync(email);
            var registered = false;
            var viewModel = Screen.Attach(new VerifyEmailAndRegisterViewModel(null, email));

            viewModel.VerifyAndRegister(() => registered = true, v => { }, r => { });
            // Five polls 100 ms apart, about half a second, show that nothing registers while the
            // link is still unopened.
            for (int i = 0; i < 5; i++)
            {
                viewModel.VerifyNow();
                await Task.Delay(100);
            }
            Assert.False(registered);
            Assert.Equal(email, Settings.Instance.EmailUnderVerification);

            await Session.OpenVerificationLinkAsync(email);
            // Registration completes in the background, so VerifyNow is repeated until the success
            // callback sets registered.
            await Until(() => registered, viewModel.VerifyNow);
            Assert.Equal("GARVA", OrganizationConnection.Instance.Configuration.Code);
            Assert.Null(Settings.Instance.EmailUnderVerification);
        }

        [Fact]
        public async Task APausedVerificationIsResumedByTheRegistrationScreenAndACancelledOneIsNot()
        {
            App.Start();
            var email = Session.NewEmail();
            await Session.SendVerificationMailAsync(email);
            var paused = Screen.Attach(new VerifyEmailAndRegisterViewModel(null, email));
            paused.VerifyAndRegister(() => { }, v => { }, r => { });
            await Until(() => Settings.Instance.EmailUnderVerification == email);

            // Pausing must keep the address under verification, so the registration screen's
            // OnCreate hands it to its resume callback.
            paused.Pause();
            await Task.Delay(200);
            string resumed = null;
            Screen.Attach(new FirstTimeRegistrationViewModel(null, () => { }, e => resumed = e, e => { })).OnCreate();
            Assert.Equal(email, resumed);

            var cancelled = Screen.Attach(new VerifyEmailAndRegisterViewModel(null, email));
            cancelled.VerifyAndRegister(() => { }, v => { }, r => { });
            await Task.Delay(200);
            // Unlike pausing, cancelling must clear the pending address from settings.
            cancelled.Cancel();
            await Until(() => Settings.Instance.EmailUnderVerification == null);
        }

        [Fact]
        public async Task AnAddressInAnUnmappedDomainRegistersByOrganizationCode()
        {
            await OrganizationConnection.DisconnectAsync();
            // A random 8-hex-digit part keeps the address unique per run; in the unmapped.test
            // domain the test expects verification to ask for a code rather than register.
            var email = "someone." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@unmapped.test";
            await Session.SendVerificationMailAsync(email);
            await Session.OpenVerificationLinkAsync(email);
            VerifiedEmail needsCode = null;
            var verify = Screen.Attach(new VerifyEmailAndRegisterViewModel(null, email));
            verify.VerifyAndRegister(() => { }, v => needsCode = v, r => { });
            await Until(() => needsCode != null, verify.VerifyNow);
            // No organization is connected yet, because the domain alone chose none.
            Assert.Null(OrganizationConnection.Instance);

            var registered = false;
            var viewModel = Screen.Attach(new OrganizationRegistrationViewModel(null, needsCode.Id, () => registered = true, () => { }));
            // The entered code is trimmed and upper-cased, so " north " registers as NORTH.
            Assert.True(await viewModel.Register(" north "));

            Assert.True(registered);
            var org = OrganizationConnection.Instance.Configuration;
            Assert.Equal("NORTH", org.Code);
            Assert.Equal(email, org.VerifiedEmail.Email);
            // The connected user must be the one the server created for this address.
            Assert.Equal(org.User.UserId, App.Server.Users.Single(u => u.Email == email).UserId);
        }

        [Fact]
        public async Task AnOrganizationCodeIsConfirmedThenCheckedAndAFailureKeepsTheConnection()
        {
            var garva = await Session.ConnectNewUserAsync();
            var viewModel = Screen.Attach(new OrganizationRegistrationViewModel(null, garva.VerifiedEmailId, () => { }, () => { }));

            // Empty, malformed and unknown codes each produce a SwitchOrganizationDialogModel
            // confirmation first and the error dialog second, so the confirmation comes before the
            // code is checked.
            var empty = await ShownAsync(() => viewModel.Register(" "));
            var invalid = await ShownAsync(() => viewModel.Register("no such"));
            var unknown = await ShownAsync(() => viewModel.Register("NOSUCH"));
            // Screen.Answer chooses the button index for each dialog; 1 declines the switch, while
            // 0, as used for the three calls above, lets the check go on, and the finally restores
            // it.
            Screen.Answer = d => 1;
            List<IDialogModel> declined;
            try
            {
                declined = await ShownAsync(async () => Assert.False(await viewModel.Register("NORTH")));
            }
            finally
            {
                Screen.Answer = d => 0;
            }

            Assert.IsType<SwitchOrganizationDialogModel>(empty[0]);
            Assert.Equal(Errors.ByStatusCode(Error.RegistrationEmptyOrgCode).DisplayMessage, empty[1].Message);
            Assert.Equal(Errors.ByStatusCode(Error.InvalidRegistrationOrgCode).DisplayMessage, invalid[1].Message);
            Assert.Equal(2, unknown.Count);
            // For an unknown code, the error dialog also offers to send the log.
            Assert.Contains(errors.send_log, unknown[1].ButtonLabels);
            Assert.IsType<SwitchOrganizationDialogModel>(Assert.Single(declined));
            // A failed or declined registration must leave the GARVA connection in place and
            // create no NORTH user on the server.
            Assert.Same(garva, OrganizationConnection.Instance.Configuration);
            Assert.DoesNotContain(App.Server.Users, u => u.Email == garva.VerifiedEmail.Email && u.OrgCode == "NORTH");
        }

        [Fact]
        public async Task AKnownAddressAddsAnOrganizationByCodeAndANewOneIsVerifiedFirst()
        {
            var garva = await Session.ConnectNewUserAsync();
            VerifiedEmail openedOrgCode = null;
            string openedVerify = null;
            var home = false;
            // The callbacks record which screen would open next: verification for a new address,
            // the organization-code screen for a verified one, and home once finished.
            var viewModel = Screen.Attach(new RegisterAdditionalViewModel(null, e => openedVerify = e, v => openedOrgCode = v, e => { }, () => home = true));

            Assert.Contains(garva.VerifiedEmail.Email, await viewModel.GetDefaultEmailText());
            // Leading spaces and upper case must not stop the entered address from matching the
            // verified one.
            viewModel.EmailEntered(" " + garva.VerifiedEmail.Email.ToUpper());
            await Until(() => openedOrgCode != null);
            Assert.Equal(garva.VerifiedEmailId, openedOrgCode.Id);

            var email = Session.NewEmail("NORTH");
            viewModel.EmailEntered(email);
            await Until(() => openedVerify != null);
            Assert.Equal(email, openedVerify);
            await Session.OpenVerificationLinkAsync(email);
            // Counted before registering so that only the dialogs from finishing it are examined
            // below.
            var dialogs = Screen.Dialogs.Count;
            await Session.VerifyAndRegisterAsync(email);
            // Only Finished leads home; each of these three results must show no dialog and leave
            // home unvisited.
            foreach (var stays in new[] { RegistrationResult.Cancelled, RegistrationResult.Error, RegistrationResult.VerifiedButNotRegistered })
            {
                Assert.Empty(Shown(() => viewModel.HandleRegistrationResult(stays)));
            }
            Assert.False(home);
            viewModel.HandleRegistrationResult(RegistrationResult.Finished);

            Assert.True(home);
            // A location-access alert may also appear, so it is excluded before requiring a single
            // switch confirmation.
            Assert.IsType<SwitchOrganizationDialogModel>(Screen.Dialogs.Skip(dialogs).Single(d => d.Title != strings.location_access_sending_with_alert_response_title));
            Assert.Equal("NORTH", OrganizationConnection.Instance.Configuration.Code);
            Assert.Equal(email, OrganizationConnection.Instance.Configuration.VerifiedEmail.Email);
        }

        private static void AssertShows(Error error, Action action)
        {
            // Requires the action to show exactly one dialog whose message is the display text for
            // error.
            Assert.Equal(Errors.ByStatusCode(error).DisplayMessage, Assert.Single(Shown(action)).Message);
        }

        // The dialogs an action shows (the stand-in screens answer them at once).
        internal static List<IDialogModel> Shown(Action action)
        {
            // Counting before the action and skipping that many afterwards isolates its dialogs;
            // the new ones are copied under the list's lock.
            var before = Screen.Dialogs.Count;
            action();
            lock (Screen.Dialogs)
            {
                return Screen.Dialogs.Skip(before).ToList();
            }
        }

        internal static async Task<List<IDialogModel>> ShownAsync(Func<Task> action)
        {
            // Same as Shown but awaits the action, so dialogs shown after an await inside it are
            // included.
            var before = Screen.Dialogs.Count;
            await action();
            lock (Screen.Dialogs)
            {
                return Screen.Dialogs.Skip(before).ToList();
            }
        }

        // Waits (at most 10 s) for what a background task of the app does; poll is run between looks.
        internal static async Task Until(Func<bool> condition, Action poll = null)
        {
            // The deadline is checked before each poll, so a condition never met fails with "timed
            // out" after about 10 s.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                poll?.Invoke();
                await Task.Delay(50);
            }
        }
    }
}
