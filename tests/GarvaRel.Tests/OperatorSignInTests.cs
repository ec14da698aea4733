/*
 * Drives operator sign-in through the navigation menu, the organization info screen and the home
 * screen, then checks what App.Server recorded: grants, tokens and callers, along with the dialogs
 * and menu state the app shows. Each fact connects a new operator with ConnectOperatorAsync, which
 * sets StandInEnvironment.OAuthUsername so the sign-in page gets answered. OpenPublishingAsync
 * turns the menu's success and error callbacks into one awaited Error. SignIns counts
 * authorization_code grants, so a fresh sign-in can be told apart from a reused or refreshed
 * token. The facts change static settings on the environment, fingerprint, jailbreak and
 * connectivity classes and on the server, so Dispose puts them all back after every fact.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GarvaRel.Shared.Controllers;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using GarvaRel.Stubs.Server;
using Plugin.Fingerprint.Abstractions;
using Res;
using Xunit;

namespace GarvaRel.Tests
{
    // Operator sign-in to the IWS API (user name, smart card, fallback, logout), biometric login,
    // the "authentication method changed" prompt, the rooted-device warning.
    public class OperatorSignInTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each awaited callback and polling loop in this class, so a callback that
        /// never fires fails the fact instead of hanging the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// xUnit creates a new instance for each fact and calls Dispose after it, so these resets
        /// keep one fact's changes to shared static state out of the next. They restore the state
        /// the facts start from: a connected, unrooted device with no fingerprint hardware, and a
        /// one-minute authorization code lifetime.
        /// </summary>
        public void Dispose()
        {
            // Dialogs are answered with 0 again, undoing custom answers such as the one that
            // switches biometrics off.
            Screen.Answer = dialog => 0;
            StandInEnvironment.OAuthUsername = null;
            StandInEnvironment.SmartCardCertificate = null;
            StandInFingerprint.Availability = FingerprintAvailability.NoFingerprint;
            StandInFingerprint.Result = FingerprintAuthenticationResultStatus.Succeeded;
            StandInJailbreakDetection.IsJailbroken = false;
            StandInConnectivity.Connected = true;
            ChangeConfigurationManager.Instance.IsDialogShowingForSecurity = false;
            App.Server.AuthorizationCodeLifetime = TimeSpan.FromMinutes(1);
            // SECURE goes back to smart card with fallback; the smart card switching fact sets it
            // to user name and password first.
            SetAuthentication("CAC,ATUSR");
        }

        [Fact]
        public async Task AnOperatorSignsInOnceLaterCallsReuseTheTokenAndAnExpiredTokenIsRefreshed()
        {
            // Connecting alone does not sign in to IWS, so the menu offers no logout yet.
            var account = await ConnectOperatorAsync();
            var menu = Menu();
            Assert.False(menu.IsLogOutMenuEnabled);

            // The first opening signs in with an authorization code; the second must reuse the
            // stored token, which the single sign-in counted below confirms.
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));

            var publishing = await OrganizationConnection.Instance.GetPublishService();
            Assert.Equal(Error.IWSAPIResponseSuccess, (await publishing.GetMobileTemplatesAsync(e => Task.FromResult(true))).ErrorStatusCode);
            // Expiring the server's tokens makes the next call use the refresh token instead of
            // signing in again, giving the one refresh_token grant asserted below.
            App.Server.ExpireIwsSignInTokens(account.OrgCode, account.Username);
            Assert.Equal(Error.IWSAPIResponseSuccess, (await publishing.GetMobileTemplatesAsync(e => Task.FromResult(true))).ErrorStatusCode);

            Assert.Equal(1, SignIns(account));
            Assert.Single(App.Server.IwsGrants, g => g.Username == account.Username && g.GrantType == "refresh_token");
            // The stored access token must resolve to this operator on the server, so the
            // refreshed token still belongs to the same account.
            var token = await OrganizationConnection.Instance.GetAPIContext().GetAccessTokenFromDBAsync(account.OrgCode);
            Assert.Equal(account.Username, App.Server.FindIwsCaller(token).Username);
            // RefreshMenus rebuilds the sections, and the first one then lists the logout entry
            // for the signed-in operator.
            menu.RefreshMenus();
            Assert.Contains(menu.GetSection(0).Menus, m => m.Title == strings.menu_user_logout);

            // A disconnect and reconnect to the same organization keeps the sign-in: a new menu
            // still enables logout.
            var org = OrganizationConnection.Instance.Configuration;
            await OrganizationConnection.DisconnectAsync();
            await OrganizationConnection.ConnectAsync(org);
            Assert.True(Menu().IsLogOutMenuEnabled);
        }

        [Fact]
        public async Task AnExpiredCodeOrAnUnknownUserIsRefusedWithTheErrorDialog()
        {
            var account = await ConnectOperatorAsync();
            var menu = Menu();

            // With a zero lifetime the server refuses the authorization code, so the sign-in ends
            // in Unauthorized; ShowErrorAsync hands it to the menu's error handler so its dialog
            // is shown.
            App.Server.AuthorizationCodeLifetime = TimeSpan.Zero;
            Assert.Equal(Error.IWSAPIErrorUnauthorized, await ShowErrorAsync(menu, await OpenPublishingAsync(menu)));
            App.Server.AuthorizationCodeLifetime = TimeSpan.FromMinutes(1);
            // A user name with no IWS account is refused with the same error.
            StandInEnvironment.OAuthUsername = "not-an-operator";
            Assert.Equal(Error.IWSAPIErrorUnauthorized, await ShowErrorAsync(menu, await OpenPublishingAsync(menu)));

            // The last dialog carries the title the error table gives Unauthorized, and no
            // authorization code grant was recorded, so neither refusal counted as a sign-in.
            Assert.Equal(Errors.ByStatusCode(Error.IWSAPIErrorUnauthorized).Title, Screen.Dialogs.Last().Title);
            Assert.Equal(0, SignIns(account));
            Assert.False(menu.IsLogOutMenuEnabled);
            // With the operator's user name restored, the same menu signs in, so a refusal does
            // not block the next attempt.
            StandInEnvironment.OAuthUsername = account.Username;
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
        }

        [Fact]
        public async Task BiometricLoginIsSwitchedOnWithASignInUsedInsteadOfItAndSwitchedOff()
        {
            var account = await ConnectOperatorAsync();
            // Fingerprint hardware is reported available, and the info screen's biometric section
            // is then visible.
            StandInFingerprint.Availability = FingerprintAvailability.Available;
            var info = Screen.Attach(new OrganizationInfoViewViewModel(null));
            info.LoadDataForOrganization(OrganizationConnection.Instance.Configuration);
            Assert.True(await info.IsBiometricAuthenticationSectionVisible());
            bool? switchedOn = null;

            // Switching biometrics on signs the operator in once: the callback reports true and
            // one sign-in is counted.
            await info.UpdateBiometricSettingInDBAsync(true, on => switchedOn = on);
            Assert.True(switchedOn);
            Assert.True(info.UserSettingsForBiometricAuthProperty);
            Assert.Equal(1, SignIns(account));

            // With no user name to answer the sign-in page, the next opening succeeds through the
            // stored biometric login, as IsUserAuthenticatedViaBiometric confirms.
            StandInEnvironment.OAuthUsername = null;
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(Menu()));
            Assert.True(OrganizationConnection.Instance.IsUserAuthenticatedViaBiometric);

            // Switching off reports false and clears the setting; the next opening reuses the
            // token without biometrics and without a second sign-in.
            await info.UpdateBiometricSettingInDBAsync(false, on => switchedOn = on);
            Assert.False(switchedOn);
            Assert.False(info.UserSettingsForBiometricAuthProperty);
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(Menu()));
            Assert.False(OrganizationConnection.Instance.IsUserAuthenticatedViaBiometric);
            Assert.Equal(1, SignIns(account));
        }

        [Fact]
        public async Task TheFirstSignInOffersBiometricsAndAFailedReadingOffersToSwitchThemOff()
        {
            var account = await ConnectOperatorAsync();
            StandInFingerprint.Availability = FingerprintAvailability.Available;
            var menu = Menu();

            // The first sign-in with hardware available shows the biometric offer, and with the
            // default answer of 0 the setting is turned on.
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
            Assert.Contains(Screen.Dialogs, d => d.Title == strings.access_biometric_authentication_title);
            Assert.True(OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth);

            // A failed fingerprint reading ends the opening with BiometricAuthFailed instead of
            // going to the sign-in page.
            StandInFingerprint.Result = FingerprintAuthenticationResultStatus.Failed;
            Assert.Equal(Error.BiometricAuthFailed, await OpenPublishingAsync(menu));
            // Answering 1 to the failure dialog alone, and 0 to any other, picks the choice that
            // clears both the biometric setting and the user's preference.
            Screen.Answer = dialog => dialog.Title == errors.biometric_auth_failed_title ? 1 : 0;
            await menu.DisplayBiometricFailedDialog();

            Assert.False(OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth);
            Assert.False(OrganizationConnection.Instance.Configuration.UserPrefForBiometricAuth);
            // The stored token is used again afterwards, so the count stays at one sign-in.
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
            Assert.Equal(1, SignIns(account));
        }

        [Fact]
        public async Task AnUnknownSmartCardFallsBackToTheUserNameAfterThePromptAndTheOperatorsCardSignsIn()
        {
            var account = await ConnectOperatorAsync("SECURE");
            var menu = Menu();
            // A certificate whose common name is not an IWS user makes the card sign-in fail.
            StandInEnvironment.SmartCardCertificate = Card("someone-else");
            // Counting first lets the assertions look only at dialogs shown during this opening.
            var dialogs = Screen.Dialogs.Count;
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));

            // Exactly one dialog, the CertificateUserNotFound prompt, comes before the fallback to
            // the user name; that fallback signs in once and does not leave the connection in
            // fallback mode.
            var prompt = Assert.Single(Screen.Dialogs.Skip(dialogs));
            Assert.Equal(Errors.ByStatusCode(Error.CertificateUserNotFound).Message, prompt.Message);
            Assert.Equal(1, SignIns(account));
            Assert.False(OrganizationConnection.Instance.IsUserAuthenticationInFallbackMode);

            // With no user name set, success must come from the card whose common name is the
            // operator's user name, which is a second authorization code sign-in.
            StandInEnvironment.OAuthUsername = null;
            StandInEnvironment.SmartCardCertificate = Card(account.Username);
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
            Assert.Equal(2, SignIns(account));
        }

        [Fact]
        public async Task SwitchingTheOrganizationToSmartCardsDropsTheSignInAndBiometricLogin()
        {
            App.Start();
            // SECURE is switched to user name and password, so the operator signs in and the first
            // sign-in turns biometrics on.
            SetAuthentication("");
            await ConnectOperatorAsync("SECURE");
            StandInFingerprint.Availability = FingerprintAvailability.Available;
            var menu = Menu();
            Assert.Equal(Error.IWSAPIAuthenticationSuccess, await OpenPublishingAsync(menu));
            Assert.True(OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth);

            // Going back to smart cards and refreshing the configuration drops the sign-in:
            // biometric login goes off, the smart card dialog is shown, SECURE's stored token is
            // removed and logout is disabled.
            SetAuthentication("CAC,ATUSR");
            await OrganizationConnection.Instance.RefreshConfigurationAsync();

            // The setting is polled rather than asserted at once, since the refresh's effects can
            // land after it returns.
            await Eventually(() => !OrganizationConnection.Instance.Configuration.UserSettingsForBiometricAuth);
            Assert.Contains(Screen.Dialogs, d => d.Title == strings.smart_card_authentication_title);
            Assert.Null(await OrganizationConnection.Instance.GetAPIContext().GetAccessTokenFromDBAsync("SECURE"));
            Assert.False(menu.IsLogOutMenuEnabled);
        }

        [Fact]
        public async Task ARootedDeviceIsWarnedOfOfflineWhereTheOrganizationAsksAndTheAppCloses()
        {
            await Session.ConnectNewUserAsync("SECURE");
            // Completes when the app asks to terminate; RunContinuationsAsynchronously keeps the
            // test's continuation from running inside the terminate callback.
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The static action is saved here and restored in finally so later facts keep the
            // normal terminate behaviour.
            var terminate = PlatformActions.TerminateApplication;
            PlatformActions.TerminateApplication = () => closed.TrySetResult(true);
            var home = Screen.Attach(new HomeViewModel(() => { }, (e, a) => { }, () => { }, () => { }, () => { }));
            var dialogs = Screen.Dialogs.Count;
            try
            {
                // Offline and rooted together on SECURE, so resuming the home screen shows the
                // warning and then asks to close the app.
                StandInConnectivity.Connected = false;
                StandInJailbreakDetection.IsJailbroken = true;
                home.OnResume();
                // WaitAsync throws TimeoutException if no terminate request arrives within
                // Timeout.
                await closed.Task.WaitAsync(Timeout);
                home.OnPause();
            }
            finally
            {
                PlatformActions.TerminateApplication = terminate;
            }
            // Exactly one compromised-OS warning is among the dialogs shown since the resume.
            Assert.Single(Screen.Dialogs.Skip(dialogs), d => d.Title == strings.os_security_compromised_title);
        }

        // A new user whose address the organization's IWS has as an operator account, connected; the sign-in page
        // is answered with the account's user name.
        private static async Task<IwsAccount> ConnectOperatorAsync(string orgCode = "GARVA")
        {
            // The user name is op- plus the address's part before the @, so an address jo@example
            // gives op-jo.
            var email = Session.NewEmail(orgCode);
            var account = App.Server.AddIwsAccount(orgCode, email, "op-" + email.Substring(0, email.IndexOf('@')));
            await Session.ConnectNewUserAsync(orgCode, email);
            // Fails early if registration did not make the new user an operator.
            Assert.True(OrganizationConnection.Instance.User.IsOperator);
            // Set after connecting; from here each sign-in page is answered with this name until a
            // fact clears or changes it.
            StandInEnvironment.OAuthUsername = account.Username;
            return account;
        }

        // The IWS console's authentication setting of SECURE: "" user name and password, "CAC,ATUSR" smart card with fallback.
        private static void SetAuthentication(string auth)
        {
            // Changes the server's copy of SECURE, which the app picks up on a later configuration
            // load such as RefreshConfigurationAsync.
            App.Server.ChangeOrganization("SECURE", org => org.Settings.OtherSettings["Auth"] = auth);
        }

        private static NavigationMenuViewModel Menu()
        {
            // Every navigation callback is a no-op; the facts read the menu's state and the
            // dialogs instead.
            return Screen.Attach(new NavigationMenuViewModel(() => { }, () => { }, () => { }, () => { }, (r, t, m, p) => { }, (r, t, m, p) => { },
                                                             () => { }, url => { }, () => { }, () => { }, () => { }, () => { }, () => { }, () => { }, () => { }));
        }

        // The side menu's "Alert publishing": signs in as needed; the scenario list opens on success.
        private static async Task<Error> OpenPublishingAsync(NavigationMenuViewModel menu)
        {
            // TrySetResult lets only the first of the two callbacks settle the task, and
            // asynchronous continuations keep the awaiting test off the callback's thread.
            var done = new TaskCompletionSource<Error>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Success settles the task as IWSAPIAuthenticationSuccess, so callers compare one
            // Error whichever callback fired.
            menu.PublishingButtonClick(OrganizationConnection.Instance.Configuration.Code,
                                       () => done.TrySetResult(Error.IWSAPIAuthenticationSuccess), error => done.TrySetResult(error));
            // Throws TimeoutException if neither callback fires within Timeout.
            return await done.Task.WaitAsync(Timeout);
        }

        private static async Task<Error> ShowErrorAsync(ViewModel screen, Error error)
        {
            // Returns the error unchanged, so a caller can assert on it once its dialog has been
            // shown.
            await screen.ErrorHandler.HandleAsync(error);
            return error;
        }

        private static int SignIns(IwsAccount account)
        {
            // Only authorization_code grants count as sign-ins; refresh_token grants from expired
            // tokens do not.
            return App.Server.IwsGrants.Count(g => g.Username == account.Username && g.GrantType == "authorization_code");
        }

        private static X509Certificate2 Card(string holder)
        {
            using (var key = ECDsa.Create())
            {
                // The holder becomes the certificate's common name, which is how the facts tell
                // the operator's card from someone else's. It is valid from a day ago to a year
                // ahead, so it is in date when used.
                return new CertificateRequest("CN=" + holder, key, HashAlgorithmName.SHA256)
                    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            }
        }

        private static async Task Eventually(Func<bool> condition)
        {
            // Polls every 50 ms; a condition already true returns at once, and one still false
            // after Timeout fails with "Timed out waiting".
            var until = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "Timed out waiting");
                await Task.Delay(50);
            }
        }
    }
}
