/*
 * Verifies an email address by registering it with a remote service, then polling until the owner
 * confirms it. SendEmailAsync obtains a registration key and stores it, and the constructor also
 * loads any stored key. Verify marks the email as under verification in Settings and loops in
 * VerifyEmail until a signed access key arrives, then saves the full VerifiedEmail. The loop polls
 * every 20 seconds, and VerifyNow or Cancel can wake it early. Pause stops the loop but leaves the
 * mark in Settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using DiContainer = GarvaRel.Shared.Utils.DiContainer;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Shared.Registration
{
    /// <summary>
    /// Implementation of IEmailVerifier
    /// </summary>
    public class EmailVerifier : IEmailVerifier
    {
        /// <summary>
        /// This is the upper bound on each wait between polls; VerifyNow or Cancel end a wait
        /// sooner.
        /// </summary>
        static readonly TimeSpan EmailVerificationInterval = TimeSpan.FromSeconds(20);
        readonly string email;
        readonly string udid;
        /// <summary>
        /// Set both by the stored-key lookup started in the constructor and by SendEmailAsync.
        /// While it is null, VerifyEmail skips the remote call and only waits.
        /// </summary>
        string registrationKey;
        /// <summary>
        /// Starts unsignaled. Each Set releases one WaitOne in the polling loop and then resets, so
        /// a Set with no waiter makes the next wait return at once.
        /// </summary>
        readonly AutoResetEvent resetEvent = new AutoResetEvent(false);
        readonly RegistrationService registrationService = new RegistrationService("");
        readonly CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Cleared only by Pause. After a pause, Verify's finally block leaves the
        /// under-verification email in Settings; after success, failure or Cancel it clears it.
        /// </summary>
        bool shouldClearVerifyingFlag = true;
        readonly CancellationToken token;

        public string Email => email;

        public EmailVerifier(string email)
        {
            this.email = email;
            this.udid = Settings.Instance.Udid;
            token = tokenSource.Token;
            if (!string.IsNullOrEmpty(email))
            {
                // Started without awaiting, so the key may still be null when polling begins. No
                // lookup runs for a null or empty email.
                GetRegistrationKey().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the key stored for this email, or null when no record matches, and caches a
        /// found key in registrationKey.
        /// </summary>
        async Task<string> GetRegistrationKey()
        {
            var user = await DiContainer.Default.Resolve<IDao>().Find<VerifiedEmail>(ue => ue.Email.Equals(email));
            if (user != null)
            {
                registrationKey = user.EmailRegistrationKey;
                return user.EmailRegistrationKey;
            }
            return null;
        }

        public void Cancel()
        {
            // Cancelling the token and then signaling the event makes a waiting poll loop wake
            // immediately, and ThrowIfCancellationRequested then throws OperationCanceledException
            // out of Verify.
            tokenSource.Cancel();
            resetEvent.Set();
        }

        public void Pause()
        {
            // Calling Pause after Cancel, or a second time, does nothing, so the flag keeps its
            // value.
            if (tokenSource.IsCancellationRequested)
            {
                return;
            }

            shouldClearVerifyingFlag = false;
            Cancel();
        }

        async Task SaveUserEmailAndRegistrationKey(string newRegistrationKey, string newEmail)
        {
            var ue = new VerifiedEmail {Email = newEmail, EmailRegistrationKey = newRegistrationKey};
            // Stores a record holding only the email and key; VerifyEmail later saves the full
            // record under the same email predicate.
            await DiContainer.Default.Resolve<IDao>().Insert(ue, ue1 => ue1.Email.Equals(newEmail));
        }

        async Task SendEmailAsync()
        {
            if (!TextUtils.ValidateEmail(email))
            {
                throw new InvalidEmailException($"[{email}] is not a valid email address");
            }

            string pssUrl = Settings.Instance.PssUrl;
            // An unset PSS url is allowed. A set one must be a well-formed absolute URI, so a bare
            // host name without a scheme, such as example.com, is rejected.
            if (!string.IsNullOrEmpty(pssUrl) && !Uri.IsWellFormedUriString(pssUrl, UriKind.Absolute))
            {
                throw new InvalidPssUrlException($"[{pssUrl}] is not a valid PSS url");
            }

           string regKey = await registrationService.RegisterWithEmail(email, udid, token);
            // Assigned before the check, so a null result also replaces any key loaded earlier.
            registrationKey = regKey;
            if(string.IsNullOrEmpty(regKey))
            {
                throw new InvalidOperationException("createemail returned null");
            }

            await SaveUserEmailAndRegistrationKey(regKey, email);
        }

        public async Task SendAnotherEmailAsync()
        {
            await SendEmailAsync();
        }

        public void VerifyNow()
        {
            resetEvent.Set();
        }

        public async Task<VerifiedEmail> Verify()
        {
            try
            {
                // Writes the email to Settings only when it differs from the one already stored.
                if (!email.Equals(Settings.Instance.EmailUnderVerification))
                {
                    Settings.Instance.EmailUnderVerification = email;
                }
                return await VerifyEmail();
            }
            finally
            {
                if (shouldClearVerifyingFlag)
                {
                    Settings.Instance.ClearVerifyingEmail();
                }
            }
        }

        async Task SaveUserEmail(VerifiedEmail verifiedEmail)
        {
            await DiContainer.Default.Resolve<IDao>().Insert(verifiedEmail, user => user.Email.Equals(email));
        }

        async Task<VerifiedEmail> VerifyEmail()
        {
            CheckOnEmail verifyEmailResponse = null;

            // Each pass polls once if a key is known, then waits up to 20 seconds; the loop ends
            // only when a response carries a non-empty SignedAccessKey.
            while (verifyEmailResponse == null || String.IsNullOrEmpty(verifyEmailResponse.SignedAccessKey))
            {
                try
                {
                    if (registrationKey != null)
                    {
                        verifyEmailResponse = await registrationService.VerifyEmail(email, registrationKey, token);
                    }
                    if (verifyEmailResponse != null && !String.IsNullOrEmpty(verifyEmailResponse.SignedAccessKey))
                    {
                        Logger.Info("SignedAccessKey Is recieved Move to next Step...........");
                        break;
                    }
                }
                catch (RemoteReturnedNotOkException e)
                {
                    // InvalidCredentials means the address has not been confirmed yet, so the loop
                    // retries. Every other remote error propagates out of Verify.
                    if (e.Error != Error.InvalidCredentials)
                    {
                        throw;
                    }
                    Logger.Info(
                        $"User did not verify email, waiting for {EmailVerificationInterval.TotalSeconds} seconds before trying again.");
                }

                // Returns after 20 seconds or as soon as VerifyNow or Cancel signals. If Cancel
                // arrives during this wait, the token check throws within the same pass instead of
                // polling again.
                resetEvent.WaitOne(EmailVerificationInterval);
                token.ThrowIfCancellationRequested();
            }

            // Combines the registration key that led to the signed access key with the database
            // key and timestamp from the response.
            var ue = new VerifiedEmail(email, registrationKey, verifyEmailResponse.SignedAccessDbKey,
                                       verifyEmailResponse.SignedAccessKey, verifyEmailResponse.TimeStamp);
            Logger.Info("Email Verification Success");
            await SaveUserEmail(ue);
            return ue;
        }
    }
}
