/*
 * Logs the operator in to the publish service with a password and calls onLoginSuccess once a
 * publish service session exists. PasswordEntered wraps the attempt in a busy indicator whose
 * cancel action is CancelRequested. That cancel reaches the login through the
 * CancellationTokenSource that each attempt creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public class OperatorLoginViewModel: ViewModel
    {
        Action onLoginSuccess;
        /// <summary>
        /// Replaced on each login attempt. It stays null until the first attempt, so a cancel
        /// before then does nothing.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private OrganizationConnection orgConn = OrganizationConnection.Instance;

        public string OperatorUserName => orgConn.User.OperatorUserName;

        public OperatorLoginViewModel(Action onLoginSuccess)
        {
            this.onLoginSuccess = onLoginSuccess;
        }

        /// <summary>
        /// Called when User enter password, initiate login operation
        /// </summary>
        /// <param name="password"></param>
        public async void PasswordEntered(string password)
        {
            using (await CreateBusyIndicator(Res.strings.logging_in, CancelRequested))
            {
                await AttemptLoginAsync(password);
            }
        }

        private async Task AttemptLoginAsync(string password)
        {
            var loginResponse = await OrganizationConnection.Instance.GetPublishService();
            // A non-null result means a publish session already exists, so the password login is
            // skipped and success is reported at once.
            if (loginResponse == null)
            {
                tokenSource = new CancellationTokenSource();
                try
                {
                    Logger.Info("Attempting to Login");
                    await OrganizationConnection.Instance.LoginToPublishServiceAsync(password, tokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // A cancellation or any other failure returns early, so onLoginSuccess runs
                    // only after a login that finished.
                    Logger.Info("Operator login was cancelled by user");
                    return;
                }
                catch (Exception ex)
                {
                    ErrorHandler.Handle(ex, Error.PublishingUnknownError);
                    return;
                }
            }
            Logger.Info("Login Success");
            onLoginSuccess();
        }

        public void CancelRequested()
        {
            tokenSource?.Cancel();
        }
    }
}
