/*
 * Runs first-time registration by email. It validates the address and an optional server URL,
 * stores the URL in settings, gets a registration key from the server, and saves it with the email
 * before a callback opens the verification screen. On first construction it may take a URL and
 * email from app configuration. If sending fails with certain connection errors while that
 * configured URL is in use, it retries once with the URL cleared. OnCreate resumes a pending
 * verification or shows a one-time first-run message.
 */
using Res;

using System;
using System.Net;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.Registration;
using Plugin.Connectivity;
using Shared.Interface;
using Shared.Utils;

namespace GarvaRel.Shared.ViewModel
{
    public class FirstTimeRegistrationViewModel : RegistrationViewModel
    {
        readonly Action<string> openVerifyEmail;
        private readonly Action<string> setEmail;
        readonly Action showFirstRunMessage;
        /// <summary>
        /// True only while the stored server URL came from app configuration. It is cleared before
        /// the fallback retry, so that retry cannot repeat.
        /// </summary>
        public bool isPSSUrlReadFromAppConfig = false;
        /// <summary>
        /// The untrimmed email as entered, kept so the fallback retry can call StartRegistration
        /// again.
        /// </summary>
        private string strEmail;
        public bool IsPssUrlVisible
        {
            get
            {
                if (DiContainer.Default.Resolve<IEnvironment>().IsDEBUG)
                {
                    return true;
                }
                return false;
            }
        }
        private string emailIdInAppConfig = "";

        /// <summary>
        /// In debug builds, returns the stored URL, or a fixed default when none is stored.
        /// Otherwise it defers to PssUrlOrDefault.
        /// </summary>
        public string LastPssUrlUsed
        {
            get
            {
                if (DiContainer.Default.Resolve<IEnvironment>().IsDEBUG)
                {
                    string strPssUrl = Settings.Instance.PssUrl;
                    if (!string.IsNullOrEmpty(strPssUrl))
                    {
                        return strPssUrl;
                    }
                    return "https://mobile.vendor.example";
                }
                return Settings.Instance.PssUrlOrDefault;
            }
        }

        public string EmailIdInAppConfig
        {
            get
            {
                return emailIdInAppConfig;
            }
        }

        public FirstTimeRegistrationViewModel(object context, Action showFirstRunMessage, Action<string> openVerifyEmail,
            Action<string> setEmail) : base(context)
        {
            this.setEmail = setEmail;
            this.openVerifyEmail = openVerifyEmail;
            this.showFirstRunMessage = showFirstRunMessage;
            // Runs only once, because the flag is cleared right after reading. A configured URL is
            // applied only when it is non-empty and well formed. The configured email is kept
            // either way.
            if (Settings.Instance.ShouldReadAppConfigurationPSSUrlAndEmail)
            {
                emailIdInAppConfig = ApplicationConfig.Instance.GetAppConfigValue("firsttime_email");
                string strPssUrl = ApplicationConfig.Instance.GetAppConfigValue("firsttime_pssurl");
                Settings.Instance.ShouldReadAppConfigurationPSSUrlAndEmail = false;
                if (!string.IsNullOrEmpty(strPssUrl) && VerifyPssUrl(strPssUrl))
                {
                    Settings.Instance.PssUrl = strPssUrl;
                    isPSSUrlReadFromAppConfig = true;
                    Logger.Info("PSS URL from App Config: " + strPssUrl);
                }
            }
        }

        public void StartRegistration(string email, string pssUrl)
        {
            strEmail = email;
            email = email.ToLower();
            email = email.Trim();
            if (!CrossConnectivity.Current.IsConnected)
            {
                SendLogErrorHandler.Handle(Error.CannotConnect);
                return;
            }
            if (string.IsNullOrEmpty(email))
            {
                ErrorHandler.Handle(Error.RegistrationEmailEmpty);
                return;
            }
            if (!VerifyEmailLength(email))
            {
                ErrorHandler.Handle(Error.PSSEmailTooLong);
                return;
            }
            if (!VerifyEmail(email))
            {
                ErrorHandler.Handle(Error.RegistrationEmailInvalid);
                return;
            }
            if (!VerifyPssUrl(pssUrl))
            {
                ErrorHandler.Handle(Errors.UnknownError(errors.pss_url_malformed));
                return;
            }
            if (string.IsNullOrEmpty(pssUrl))
            {
                Settings.Instance.ClearPssUrl();
            }
            else
            {
                Settings.Instance.PssUrl = pssUrl;
            }
            SendEmailAndOpenVerify(email);
        }

        async Task SaveUserEmailAndRegistrationKey(string registrationKey, string email)
        {
            var verifiedEmail = new VerifiedEmail
            {
                Email = email,
                EmailRegistrationKey = registrationKey,
            };
            await DiContainer.Default.Resolve<IDao>().Insert(verifiedEmail, ue => ue.Email.Equals(email));
        }

        async void SendEmailAndOpenVerify(string email)
        {
            try
            {
                // Only Android shows text on the spinner; other platforms pass an empty string.
                var registrationService = new RegistrationService("");
                string strSpinner = "";
                if (DiContainer.Default.Resolve<IEnvironment>().PlatformName().Equals("Android"))
                {
                    strSpinner = strings.email_confirmation_sending;
                }
                using (await CreateBusyIndicator(strSpinner))
                {
                    string registrationKey = await registrationService.RegisterWithEmail(email, Settings.Instance.Udid);
                    // An empty key becomes an exception, so it takes the same catch path as
                    // network errors.
                    if (string.IsNullOrEmpty(registrationKey))
                    {
                        throw new InvalidOperationException("createemailwithaccesscode returned false");
                    }
                    await SaveUserEmailAndRegistrationKey(registrationKey, email);
                }
                openVerifyEmail(email);
            }
            catch (Exception exception)
            {
                // The error is always reported first. The retry applies only to a WebException
                // while the configured URL is active, and only for connect, secure channel,
                // unknown or name resolution failures.
                ErrorHandler.Handle(exception);
                if (isPSSUrlReadFromAppConfig && exception is WebException)
                {
                    WebExceptionStatus webExceptionStatus = ((WebException)exception).Status;
                    if (webExceptionStatus == WebExceptionStatus.ConnectFailure ||
                        webExceptionStatus == WebExceptionStatus.SecureChannelFailure ||
                        webExceptionStatus == WebExceptionStatus.UnknownError ||
                        webExceptionStatus == WebExceptionStatus.NameResolutionFailure)
                    {
                        // The flag is cleared before the call, so a second failure does not retry
                        // again. The empty URL makes StartRegistration clear the stored one.
                        isPSSUrlReadFromAppConfig = false;
                        StartRegistration(strEmail, string.Empty);
                    }
                }
            }
        }

        private bool VerifyEmailLength(string email)
        {
            return TextUtils.ValidateEmailLength(email);
        }

        private bool VerifyEmail(string email)
        {
            return TextUtils.ValidateEmail(email);
        }

        /// <summary>
        /// Empty means no custom URL and is accepted. Anything else must be an absolute URI, so a
        /// bare host name without a scheme is rejected.
        /// </summary>
        private bool VerifyPssUrl(string pssUrl)
        {
            if (string.IsNullOrEmpty(pssUrl))
            {
                return true;
            }
            return Uri.IsWellFormedUriString(pssUrl, UriKind.Absolute);
        }

        /// <summary>
        /// Cancelled and Error need no action here. Any other unlisted value is logged and reported
        /// as an unknown error.
        /// </summary>
        public void HandleRegistrationResult(RegistrationResult result, Action onSuccess, Action openSwitchOrganization)
        {
            switch (result)
            {
                case RegistrationResult.Finished:
                    {
                        onSuccess();
                        break;
                    }
                case RegistrationResult.Cancelled:
                case RegistrationResult.Error:
                    break;

                case RegistrationResult.VerifiedButNotRegistered:
                    {
                        openSwitchOrganization();
                        break;
                    }
                default:
                    Logger.Error("Unknown RegistrationResult value - " + result);
                    SendLogErrorHandler.Handle(Errors.UnknownError(errors.unknown_error_happened));
                    break;
            }
        }

        public void OnCreate()
        {
            // A pending verification comes first: the email is restored and the verify screen
            // reopened, and the first-run message is not considered.
            string email = Settings.Instance.EmailUnderVerification;
            if (email != null)
            {
                setEmail(email);
                openVerifyEmail(email);
            }
            else if (Settings.Instance.ShouldShowFirstRunMessage())
            {
                showFirstRunMessage();
                // Marked as shown straight after display, so it appears only once.
                Settings.Instance.SetFirstRunMessageDisplayed(true);

            }
        }

        public string TermsOfServiceURL => "http://legal.vendor.example/solution-license-agreement.html";
    }
}
