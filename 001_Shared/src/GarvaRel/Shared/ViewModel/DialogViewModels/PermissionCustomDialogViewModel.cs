/*
 * Two-button permission dialog that takes its title, message and left button text from the caller
 * and labels the right button with the settings string.
 */
using GarvaRel.Shared.Model;
using System;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class PermissionCustomDialogViewModel : TwoButtonDialogViewModel
    {
        public PermissionCustomDialogViewModel(string title, string msg, string BtncancelOrDismiss) : base(title, msg, BtncancelOrDismiss, Res.strings.settings)
        {

        }
        /// <summary>
        /// Stores only the actions; because it uses the base parameterless constructor, every text
        /// stays null until it is set.
        /// </summary>
        public PermissionCustomDialogViewModel(Action RightButtonAction = null, Action leftButtonAction = null)
        {
            this.RightButtonAction = RightButtonAction;
            LeftButtonAction = leftButtonAction;
        }
    }
}
