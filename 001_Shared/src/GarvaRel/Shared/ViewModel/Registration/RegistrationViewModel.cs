/*
 * Supplies registration screens with an ErrorHandler that shows errors in a dialog offering to
 * send the log. The error is first passed to the logging handler. If the user confirms, the log is
 * saved and attached to an email built through the external app services. Any other choice runs
 * CancelAction.
 */
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel.Registration
{
    public class RegistrationViewModel : Shared.ViewModel.ViewModel
    {
        private readonly IExternalAppServices appServices;
        public Action CancelAction { get; set; }

        private readonly object context;
        private readonly ErrorHandler sendLogErrorHandler;
        public ErrorHandler SendLogErrorHandler => sendLogErrorHandler;

        /// <summary>
        /// The context object is kept only so it can be handed to the email service, and is never
        /// used here otherwise.
        /// </summary>
        public RegistrationViewModel(object context)
        {
            this.context = context;
            appServices = DiContainer.Default.Resolve<IExternalAppServices>();
            sendLogErrorHandler = new ErrorHandler(ShowErrorDialogWithSendLogAsync);
        }

         private async Task ShowErrorDialogWithSendLogAsync(ErrorInfo errorInfo)
        {
            await ErrorHandler.LoggingErrorHandler.HandleAsync(errorInfo);
            var diag = new DialogModel(errorInfo, Res.errors.send_log, null);
            if (await ShowDialogAsync(diag) == DialogResult.OK)
            {
                // The subject is the admin log subject followed by the version label, ": " and the
                // version and build string, and the saved log file path is passed as the
                // attachment.
                await appServices.SendEmailAsync(context, "", Res.strings.admin_log_email_subject + Res.strings.version + ": " + Settings.Instance.VersionAndBuild, Res.strings.admin_log_email_message, await FileLogger.SaveLogInPath());
            }
            else
            {
                CancelAction?.Invoke();
            }
        }
    }
}
