/*
 * Builds the dialog asking whether to switch to a newly added organization. The message names the
 * current and new organizations and uses the unpair wording when a BLE device is connected, the
 * buttons are cancel then switch, and no close callback is supplied.
 */
using GarvaRel.Shared.ViewModel;
using Res;
using System;

namespace GarvaRel.Shared.Model
{
    public class SwitchOrganizationDialogModel : IDialogModel
    {
        private readonly string title;
        private readonly string message;
        private readonly string[] buttonLabels;

        public string Title => title;

        public string Message => message;

        public string[] ButtonLabels => buttonLabels;

        public System.Action OnClose => null;

        public SwitchOrganizationDialogModel(string currentOrgName, string newOrgName)
        {
            if (PairedDeviceViewModel.Instance.ConnectedBLEDevice != null)
                message = string.Format(strings.add_additional_organization_and_unpair_button_message, currentOrgName, newOrgName);
            else
                message = string.Format(strings.add_additional_organization_message, currentOrgName, newOrgName);
            title = strings.switch_to_the_new_organization;
            buttonLabels = new string[] { strings.cancel, strings.switch_label };
        }
    }
}
