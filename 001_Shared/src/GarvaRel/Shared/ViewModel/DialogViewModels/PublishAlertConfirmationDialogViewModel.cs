/*
 * Two-button dialog that asks for confirmation before publishing an alert, using the caller's
 * message, Cancel on the left and Publish on the right.
 */
using System;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class PublishAlertConfirmationDialogViewModel : TwoButtonDialogViewModel
    {
        public PublishAlertConfirmationDialogViewModel(string message) : base(Res.strings.publish_confirmation_title, message, Res.strings.cancel, Res.strings.publish)
        {

        }

        /// <summary>
        /// Chains to the message constructor so the texts are set first, then stores the optional
        /// actions.
        /// </summary>
        public PublishAlertConfirmationDialogViewModel(string message, Action RightButtonAction = null, Action leftButtonAction = null) : this(message)
        {
            this.RightButtonAction = RightButtonAction;
            LeftButtonAction = leftButtonAction;
        }
    }

}
