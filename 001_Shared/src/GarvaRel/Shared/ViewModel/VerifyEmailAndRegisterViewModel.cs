/*
 * Verifies an email address, then registers with the organization it maps to and connects,
 * reporting the outcome through callbacks run on the UI thread. VerifyAndRegister starts the work
 * on the thread pool: verification comes first, then registration and connection under a busy
 * indicator. One CancellationTokenSource covers the registration calls, and both Cancel and Pause
 * cancel it. IsRegistrationSucceeded latches to false after a failure, so later VerifyAndRegister
 * calls return at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.Registration;
using Res;

namespace GarvaRel.Shared.ViewModel
{
    public class VerifyEmailAndRegisterViewModel : RegistrationViewModel
    {
        readonly IEmailVerifier emailVerifier;
        readonly CancellationTokenSource tokenSource;
        bool IsRegistrationSucceeded = true;

        public string Title => strings.email_verification;

        public VerifyEmailAndRegisterViewModel(object context, string email)
            : base(context)
        {
            emailVerifier = CreateEmailVerifier(email);
            tokenSource = new CancellationTokenSource();
        }

        static IEmailVerifier CreateEmailVerifier(string email)
        {
            // Emails recognized by AutomationEmailVerifier get that verifier; every other address
            // uses EmailVerifier.
            if (AutomationEmailVerifier.HasEmail(email))
            {
                return new AutomationEmailVerifier(email);
            }

            return new EmailVerifier(email);
        }

        async Task TryToConnectAsync(Action onRegistered, Action<VerifiedEmail> onNeedOrganizationToken, VerifiedEmail verifiedEmail)
        {
            var org = await Organization.RegisterAsync(verifiedEmail, tokenSource.Token);

            if (org == null)
            {
                // When the email alone matches no organization, an organization code from app
                // configuration is tried, at most once, since AppConfigOrgCode clears the flag.
                if (Settings.Instance.ShouldReadAppConfiguration)
                {
                    org = await AppConfigOrgCode(verifiedEmail);
                }

                if(org == null)
                {
                    // Go back and show the OrganizationToken Prompt
                    RunOnUiThread(() => onNeedOrganizationToken(verifiedEmail));
                    return;
                }
            }

            if (OrganizationConnection.Instance != null) 
            {
                // We are already connected to an organization, so this is a switch organization flow
                var switchOrgModel = new SwitchOrganizationDialogModel(OrganizationConnection.Instance.Configuration.Name, org.Name);
                // Declining the switch leaves the current connection in place, yet onRegistered
                // still runs and ComingFromSwitchFlow is still set.
                if (await ShowConfirmDialogAsync(switchOrgModel))
                {
                    await OrganizationConnection.DisconnectAsync();
                    await OrganizationConnection.ConnectAsync(org);
                }
                PairedDeviceViewModel.Instance.ComingFromSwitchFlow = true;
                RunOnUiThread(onRegistered);
            }
            else
            {
                // We aren't connected to any other orgs, so connect
                await OrganizationConnection.ConnectAsync(org);
                RunOnUiThread(onRegistered);
            }
        }

        async Task<Organization> AppConfigOrgCode(VerifiedEmail verifiedEmail)
        {
            var orgCode = ApplicationConfig.Instance.GetAppConfigValue("firsttime_orgcode");
            // Cleared before the value is checked, so the configuration is consulted only once
            // even when no code is found.
            Settings.Instance.ShouldReadAppConfiguration = false;
            Logger.Verbose("firsttime_orgcode: " + orgCode);
            if (!string.IsNullOrEmpty(orgCode))
            {
                // VerifyAndRegisterAsync resets this flag after a connection attempt that succeeds
                // or fails with a non-cancellation error.
                Settings.Instance.IsOrgCodeReadFromAppConfig = true;
				Logger.Info("Org code is avilable from app config");
                return await Organization.RegisterAsync(verifiedEmail, orgCode, tokenSource.Token);
            }
            else
            {
                return null;
            }
		}

        public void VerifyNow()
        {
            emailVerifier.VerifyNow();
        }

        async Task VerifyAndRegisterAsync(Action onRegistered, Action<VerifiedEmail> onNeedOrganizationToken, Action<RegistrationResult> onInterrupted)
        {
            // After an earlier failure, this instance no longer runs the flow.
            if (!IsRegistrationSucceeded) return;

            Exception exception;
            VerifiedEmail verifiedEmail;

            try
            {
                verifiedEmail = await VerifyEmail();
            }
            catch (OperationCanceledException)
            {
                Logger.Info("Email verification cancelled by user");
                return;
            }
            catch (Exception ex)
            {
                exception = ex;
                await SendLogErrorHandler.HandleAsync(exception, Error.GenericRegistrationError);
                IsRegistrationSucceeded = false;
                // Other verification failures are handled by SendLogErrorHandler as
                // GenericRegistrationError and reported as RegistrationResult.Error.
                RunOnUiThread(() => onInterrupted(RegistrationResult.Error));
                return;
            }

            using (await CreateBusyIndicator(Res.strings.connecting_to_organization))
            {
                try
                {
                    await TryToConnectAsync(onRegistered, onNeedOrganizationToken, verifiedEmail);
                    Settings.Instance.IsOrgCodeReadFromAppConfig = false;
                }
                catch (OperationCanceledException)
                {
                    Logger.Info("Email verification cancelled by user");
                    RunOnUiThread(() => onInterrupted(RegistrationResult.VerifiedButNotRegistered));
                    return;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    await ErrorHandler.HandleAsync(exception);
                    IsRegistrationSucceeded = false;
                    Settings.Instance.IsOrgCodeReadFromAppConfig = false;
                    // Any other connection failure returns the user to the organization token
                    // prompt with the already verified email.
                    RunOnUiThread(() => onNeedOrganizationToken(verifiedEmail));
                }
            }
        }

        public void VerifyAndRegister(Action onRegistered, Action<VerifiedEmail> onNeedOrganizationToken, Action<RegistrationResult> onInterrupted)
        {
            // The returned task is discarded, so results arrive only through the callbacks.
            Task.Run(async () => await VerifyAndRegisterAsync(onRegistered, onNeedOrganizationToken, onInterrupted));
        }

        public void Cancel()
        {
            emailVerifier.Cancel();
            tokenSource.Cancel();
        }
        
        public void Pause()
        {
            emailVerifier.Pause();
            // Uses the same token source as Cancel; a cancelled CancellationTokenSource stays
            // cancelled, and this one is never replaced.
            tokenSource.Cancel();
        }

        async Task<VerifiedEmail> VerifyEmail()
        {
            return await emailVerifier.Verify();
        }
}

}
