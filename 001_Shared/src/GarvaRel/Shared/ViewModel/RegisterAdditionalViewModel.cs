/*
 * Drives the screen for adding another organization by email. A pending email stored in settings
 * reopens the verify step. Otherwise an entered address is trimmed, lowercased and validated, then
 * looked up among stored verified emails. An address that already has a signed access key opens
 * the organization-code step directly. Any other address is registered with the service, saved
 * with its new key, and the verify step is opened. HandleRegistrationResult returns home only when
 * registration finishes.
 */
using System;
using System.Collections.Generic;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using Res;
using GarvaRel.Shared.ViewModel.Registration;

namespace GarvaRel.Shared.ViewModel
{
    public class RegisterAdditionalViewModel : RegistrationViewModel
    {
        private readonly IDao dao;
        private readonly Action<string> openVerifyEmail;
        private readonly Action<VerifiedEmail> openOrgCode;
        private readonly Action<string> setEmail;
        private readonly Action openHome;
        public RegisterAdditionalViewModel(object context, Action<string> openVerifyEmail, Action<VerifiedEmail> openOrgCode, Action<string> setEmail, Action openHome) : base(context)
        {
            // Switches off app configuration reading as soon as this screen's model is created.
            Settings.Instance.ShouldReadAppConfiguration = false;
            this.openHome = openHome;
            dao = DiContainer.Default.Resolve<IDao>();
            this.openVerifyEmail = openVerifyEmail;
            this.openOrgCode = openOrgCode;
            this.setEmail = setEmail;
        }

        public String ActionBarTitle
        {
            get { return strings.registration; }
        }

        public void OnCreate()
        {
            // A non-null stored address means verification was left unfinished, so the field is
            // filled and the verify step reopens.
            var emailToVerify = Settings.Instance.EmailUnderVerification;
            if (emailToVerify != null)
            {
                setEmail(emailToVerify);
                openVerifyEmail(emailToVerify);
                return;
            }
            // dont do anything if no email to verify
        }

        public async Task<List<string>> GetDefaultEmailText()
        {
            List<VerifiedEmail> emails = await dao.LoadAll<VerifiedEmail>();
            // Ordinal order compares raw character codes. Example: "a.b@x" sorts before "ab@x"
            // because '.' has a lower code than 'b'.
            emails.Sort(ByEmailText);

            List<String> verifiedEmailsString = new List<string>();
            foreach (VerifiedEmail email in emails)
            {
                verifiedEmailsString.Add(email.Email);
            }
            return verifiedEmailsString;
        }

        public async void EmailEntered(string sourceEmail)
        {
            // Lowercasing before lookup and storage makes addresses match regardless of case;
            // checks run in order: empty, too long, then bad format.
            string email = sourceEmail.Trim().ToLower();
            Logger.Verbose(new LoggerParams().WithMessage("Adding Another Organization"));
            if (string.IsNullOrEmpty(email))
            {
                ErrorHandler.Handle(Errors.ByStatusCode(Error.RegistrationEmailEmpty));
                return;
            }
            if (!VerifyEmailLength(email))
            {
                ErrorHandler.Handle(Error.PSSEmailTooLong);
                return;
            }
            if (!VerifyEmail(email))
            {
                ErrorHandler.Handle(Errors.ByStatusCode(Error.RegistrationEmailInvalid));
                return;
            }
            VerifiedEmail emailWithOrg = await FindVerifiedEmail(email);
            // Null covers both an unknown address and one stored without a signed access key, so
            // either case sends a new confirmation email.
            if (emailWithOrg == null)
            {
                // Not awaited, so this method returns before sending finishes;
                // SendEmailAndOpenVerify reports its own errors.
                SendEmailAndOpenVerify(email);
            }
            else
            {
                openOrgCode(emailWithOrg);
                return;
            }
        }

        private async void SendEmailAndOpenVerify(string email)
        {
            try
            {
                var registrationService = new RegistrationService("");
                string sendingDialog = "";
                // The busy indicator shows a sending message only on Android; other platforms get
                // an empty string.
                if (DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("Android"))
                {
                    sendingDialog = strings.email_confirmation_sending;
                }
                using (await CreateBusyIndicator(sendingDialog))
                {
                    var registrationKey = await registrationService.RegisterWithEmail(email, Settings.Instance.Udid);
                    // An empty registration key is turned into an exception so the catch below
                    // reports it and the verify step is not opened.
                    if (string.IsNullOrEmpty(registrationKey))
                    {
                        throw new InvalidOperationException("createemailwithaccesscode returned false");
                    }
                    await SaveUserEmailAndRegistrationKey(registrationKey, email);
                }
                // Runs after the busy scope has closed, so the indicator is gone before
                // navigating.
                openVerifyEmail(email);
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex);
            }
        }

        private async Task SaveUserEmailAndRegistrationKey(string registrationKey, string email)
        {
            var verifiedEmail = new VerifiedEmail();
            verifiedEmail.Email = email;
            verifiedEmail.EmailRegistrationKey = registrationKey;
            // The predicate passed with the record matches on the same lowercased address.
            await DiContainer.Default.Resolve<IDao>().Insert(verifiedEmail, ue => ue.Email.Equals(email));
        }

        public async void ContinuePressed(string email)
        {
            Logger.Verbose(new LoggerParams().WithMessage("Register Additional Organization"));
            // Unlike EmailEntered, this path skips the empty, length and format checks and goes
            // straight to the lookup.
            email = email.Trim().ToLower();
            VerifiedEmail emailWithOrg = await FindVerifiedEmail(email);
            if (emailWithOrg == null)
            {
                SendEmailAndOpenVerify(email);
            }
            else
            {
                openOrgCode(emailWithOrg);
                return;
            }
        }

        private async Task<VerifiedEmail> FindVerifiedEmail(string email)
        {
            VerifiedEmail verifiedEmail = await dao.Find<VerifiedEmail>(x => x.Email.Equals(email.ToLower()));
            // Only a record holding a signed access key counts as verified; a record saved by
            // SaveUserEmailAndRegistrationKey alone has no such key and yields null.
            if (verifiedEmail != null && !string.IsNullOrEmpty(verifiedEmail.SignedAccessKey))
            {
                return verifiedEmail;
            }
            else
            {
                return null;
            }
        }

        private bool VerifyEmailLength(string email)
        {
            return TextUtils.ValidateEmailLength(email);
        }

        private static bool VerifyEmail(string email)
        {
            return TextUtils.ValidateEmail(email);
        }

        // use string comparison ordinal
        private static int ByEmailText(VerifiedEmail email1, VerifiedEmail email2)
        {
            return string.Compare(email1.Email, email2.Email, StringComparison.Ordinal);
        }

        public void HandleRegistrationResult(RegistrationResult result)
        {
            switch (result)
            {
                case RegistrationResult.Finished:
                    openHome();
                    break;
                case RegistrationResult.Cancelled:
                case RegistrationResult.Error:
                // These results need no navigation; the user stays on the current screen.
                case RegistrationResult.VerifiedButNotRegistered:
                    break;
                default:
                    // An unlisted value is logged and sent through the log-sending error handler
                    // as an unknown error.
                    Logger.Error("Unknown registration result value - " + result.ToString());
                    SendLogErrorHandler.Handle(Errors.UnknownError("Unexpected error"));
                    break;
            }
        }
    }
}
