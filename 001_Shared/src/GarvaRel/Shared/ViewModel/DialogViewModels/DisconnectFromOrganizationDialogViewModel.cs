/*
 * Confirmation dialog for leaving an organization, whose message is chosen when the dialog is
 * built.
 */
using System;
using static GarvaRel.Shared.ViewModel.PairedDeviceViewModel;

namespace GarvaRel.Shared.ViewModel.DialogViewModels
{
    public class DisconnectFromOrganizationDialogViewModel : TwoButtonDialogViewModel
    {
        /// <summary>
        /// When PairedDeviceViewModel.Instance has a connected BLE device, the message that also
        /// covers unpairing is used instead of the plain disconnect message. In both cases
        /// string.Format inserts orgName into it.
        /// </summary>
        public DisconnectFromOrganizationDialogViewModel(string orgName) : base(Res.strings.disconnect_title,
                                                                                string.Format(PairedDeviceViewModel.Instance.ConnectedBLEDevice != null ? Res.strings.disconnect_and_unpair_button_message : Res.strings.disconnect_message, orgName),
                                                                                Res.strings.cancel,
                                                                                Res.strings.disconnect)
        {

        }
        /// <summary>
        /// Runs the orgName constructor first, so the title, message and button texts are in place
        /// before the optional actions are stored.
        /// </summary>
        public DisconnectFromOrganizationDialogViewModel(string orgName,
            Action RightButtonAction = null, Action leftButtonAction = null) : this(orgName)
        {
            this.RightButtonAction = RightButtonAction;
            this.LeftButtonAction = leftButtonAction;
        }
    }

}
