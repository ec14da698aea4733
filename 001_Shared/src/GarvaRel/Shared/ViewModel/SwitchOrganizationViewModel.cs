/*
 * Drives the organization picker, whose title and back button depend on whether an organization
 * connection exists, and forwards add-organization requests to the supplied callback.
 */
using System;
using GarvaRel;
using GarvaRel.Shared.Utils;
using Res;

namespace GarvaRel.Shared.ViewModel
{
    public class SwitchOrganizationViewModel : ViewModel
    {
        private readonly Action onAddOrganizationPressed;

        public SwitchOrganizationViewModel(Action onAddOrganizationPressed)
        {
            this.onAddOrganizationPressed = onAddOrganizationPressed;
        }

        public string NotConnectedToastText => Res.strings.no_active_organization;

        public string SelectOrganizationMessage => Res.strings.select_organization_header;

        public string ActionBarTitle => IsConnectedToOrg ? Res.strings.switch_organization : Res.strings.select_organization;

        public bool IsBackEnabled => IsConnectedToOrg;

        public bool IsConnectedToOrg => OrganizationConnection.Instance != null;

        public void OnCreate()
        {
            // A pending email verification skips the picker and goes straight into the
            // add-organization flow.
            if (Settings.Instance.EmailUnderVerification != null)
            {
                onAddOrganizationPressed();
                return;
            }
        }

        public void AddOrganizationPressed()
        {
            // Until collaboration initialization completes, the add request is refused with a
            // dialog.
            if (IsCollabInitCompleted)
                onAddOrganizationPressed();
            else
                ShowDialog("", Res.strings.collaboration_init_completed, Res.strings.OK);
        }
    }
}
