/*
 * Lists the stored organizations, keeps track of which row belongs to the live connection, and
 * turns row taps into connecting, switching or opening details. The host supplies callbacks in the
 * constructor and learns of each outcome through them. PopulateOrgList must run before the list
 * has any rows, because the backing array starts out empty. A tap on an unconnected row may ask
 * for switch confirmation, then disconnects the current organization, logs in, connects and
 * records the new connected row.
 */
namespace GarvaRel.Shared.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;
    using Interface;
    using Model;
    using Res;
    using Utils;
    using Strings = Res.strings;

    public class OrganizationListViewModel : Registration.RegistrationViewModel
    {
        /// <summary>
        /// Sentinel row index meaning no row is connected or selected.
        /// </summary>
        private const int NullValue = -1;

        public int ConnectedToOrgPosition { get; private set; }

        private int selectedPosition;

        private Action connectedAction;
        private Action<int> infoButtonAction;
        private Action onSwitchFinished;
        private readonly Action onCancelSwitch;
        private readonly Action onAddOrganization;

        /// <summary>
        /// No valid index equals -1, so no row is highlighted while disconnected.
        /// </summary>
        public bool IsSelectedCell(int index) => index == ConnectedToOrgPosition;

        public bool IsConnectedToOrg => OrganizationConnection.Instance != null;

        public OrganizationListViewModel(object context, Action connectedAction, Action<int> infoButtonAction, Action onSwitchFinish, Action onCancelSwitch, Action onAddOrganization = null) : base(context)
        {
            ConnectedToOrgPosition = NullValue;
            selectedPosition = NullValue;
            this.connectedAction = connectedAction;
            this.infoButtonAction = infoButtonAction;
            this.onSwitchFinished = onSwitchFinish;
            this.onCancelSwitch = onCancelSwitch;
            this.onAddOrganization = onAddOrganization;
        }

        /// <summary>
        /// While an email address is still awaiting verification, the add-organization callback
        /// runs instead of showing the list.
        /// </summary>
        public void OnCreate()
        {
            if (Settings.Instance.EmailUnderVerification != null)
            {
                onAddOrganization?.Invoke();
                return;
            }
        }

        public string ScreenTitle
        {
            get
            {
                if (IsConnectedToOrg)
                {
                    return Strings.switch_organization;
                }
                return Strings.select_organization;
            }
        }

        private OrganizationEntry[] Organizations = new OrganizationEntry[0];

        public int GetTotalNumberOfEntries() => Organizations.Length;

        /// <summary>
        /// Walks the array to the requested index; an index that is negative or past the end
        /// returns null.
        /// </summary>
        public OrganizationEntry GetMenuByPosition(int pos)
        {
            int index = 0;
            foreach (var item in Organizations)
            {
                if (index == pos)
                {
                    return item;
                }
                index++;
            }

            return null;
        }

        /// <summary>
        /// Both counts return the number of organizations, whatever section number is passed.
        /// </summary>
        public int GetNumOfSection() => Organizations.Length;
        public int GetNumOfMenusInSection(int sectionNum) => Organizations.Length;

        /// <summary>
        /// The method is async void, so the caller cannot await it. A position outside the array
        /// throws when it is indexed, before any dialog is shown.
        /// </summary>
        public async void CellClicked(int position)
        {
            selectedPosition = position;
            if (position == ConnectedToOrgPosition)
            {
                connectedAction();
                return;
            }
           

            var selectedOrg = Organizations[selectedPosition].Organization;
            bool shouldConnect = false;
            // With no connected row, the connection goes ahead without asking for confirmation.
            if (ConnectedToOrgPosition == NullValue)
            {
                shouldConnect = true;
            }
            else if (IsCollabInitCompleted)
            { 
                var connectedOrg = Organizations[ConnectedToOrgPosition].Organization;
                shouldConnect = await ShowConfirmDialogAsync(new SwitchOrganizationDialogModel(connectedOrg.Name, selectedOrg.Name));
            }
            else
            {
                // While collaboration start-up is incomplete, only a notice is shown;
                // shouldConnect stays false, so the cancel callback runs.
                ShowDialog("",Strings.collaboration_init_completed,Strings.OK);
            }
            if (shouldConnect)
            {
                PairedDeviceViewModel.Instance.ComingFromSwitchFlow = true;
                using (await CreateBusyIndicator(Strings.connecting_to_organization))
                {
                    await PerformConnection();
                }
            }
            else
            {
                onCancelSwitch();
            }
        }

        /// <summary>
        /// The connected position and the finish callback are updated only after ConnectAsync
        /// succeeds; on failure the previous position stays.
        /// </summary>
        private async Task PerformConnection()
        {
            try
            {
                if (OrganizationConnection.IsConnected)
                {
                    await OrganizationConnection.DisconnectAsync();
                }

                var organization = Organizations[selectedPosition].Organization;
                await organization.Login();
                await OrganizationConnection.ConnectAsync(organization);
                ConnectedToOrgPosition = selectedPosition;
                onSwitchFinished();
            }
            catch (Exception ex)
            {
                // When no active organization id remains after the failure, any connected BLE
                // device is also disconnected before the error is logged.
                if (Settings.Instance.ActiveOrganizationId == 0)
                {
                   await DisconnectBTEDeviceAsync();
                }
                SendLogErrorHandler.Handle(ex);
            }
        }
        public void InfoClicked(int position)
        {
            selectedPosition = position;
            infoButtonAction(position);
        }

        /// <summary>
        /// Matches on organization id. When several entries match, the last one wins, and when none
        /// match the earlier value is left in place.
        /// </summary>
        private void FindConnectedPosition()
        {
            if (!IsConnectedToOrg)
            {
                ConnectedToOrgPosition = NullValue;
                return;
            }
            for (int i = 0; i < Organizations.Length; i++)
            {
                if (Organizations[i].Organization.Id == OrganizationConnection.Instance.Configuration.Id)
                {
                    ConnectedToOrgPosition = i;
                }
            }
        }

        /// <summary>
        /// Loads every stored organization, replaces the whole entry array and then recomputes the
        /// connected row against the new order.
        /// </summary>
        public async Task PopulateOrgList()
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            var organizations = await dao.LoadAll<Organization>();
            List<OrganizationEntry> list = new List<OrganizationEntry>();

            foreach (var org in organizations)
            {
                list.Add(new OrganizationEntry(org));
            }

            Organizations = list.ToArray();
            FindConnectedPosition();
        }

        public async Task DisconnectBTEDeviceAsync()
        {
            if(PairedDeviceViewModel.Instance.ConnectedBLEDevice != null)
            {
                await PairedDeviceViewModel.Instance.DisconnectBLEDeviceManualAsync();
            }
        }

        /// <summary>
        /// Wraps one organization for a list row; the feature summary text is built once, when the
        /// entry is created.
        /// </summary>
        public class OrganizationEntry
        {
            private readonly Organization organization;
            public Organization Organization => organization;
            public string Title => organization.Name;
            public OrganizationIcon OrganizationLogo => organization.Icon;
            public string Features { get; private set; }
            public OrganizationEntry(Organization organization)
            {
                this.organization = organization;
                this.Features = FeaturesToString(organization);
            }

            /// <summary>
            /// Builds a comma-separated summary in a fixed order, always starting with alerts. For
            /// example, with the platform map and the organization map on and only reports besides,
            /// it yields "alerts, map, reports" in the localized words.
            /// </summary>
            private static string FeaturesToString(Organization org)
            {
                var featureText = new StringBuilder(Strings.alerts);

                featureText.Append(
                    PlatformFeaturesExtensions.IsMapFeatureEnabled() && org.IsMapEnabled ? ", " + Strings.map : "");

                featureText.Append(
                    org.IsEmergencyEnabled ? ", " + Strings.emergencies : "");

                featureText.Append(
                    org.IsReportsEnabled ? ", " + Strings.reports : "");

                featureText.Append(
                    org.IsCheckInEnabled ? ", " + Strings.check_in : "");

                featureText.Append(
                    org.IsTrackMeEnabled ? ", " + Strings.track_me : "");
                featureText.Append(
                    org.IsPublishingEnabled ? ", " + Strings.alert_publishing : "");

                return featureText.ToString();
            }
        }
    }
}
