/*
 * Shows the details of a single organization and lets the user connect to it, refresh it, delete
 * it and change its per-organization settings (location sharing, silent ping, biometric login).
 * LoadDataForOrganization must run first: it sets the organization field that nearly every
 * property reads, builds the Features snapshot and fills in the connection time. The live
 * OrganizationConnection.Instance decides whether this organization is the connected one, and
 * settings changes are written to that connection's Configuration through the IDao service.
 * StartRefresh swaps in freshly fetched configuration but copies the user's local location and
 * biometric choices across, then reloads the view data.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Services.AuthService;
using GarvaRel.Shared.Utils;
using Res;
using Strings = Res.strings;

namespace GarvaRel.Shared.ViewModel
{
    using Shared.Interface;
    using Shared.Model;
    using Shared.Utils;
    using Source.Utils;
    using System.Collections.Generic;

    public class OrganizationInfoViewViewModel : Registration.RegistrationViewModel
    {
        /// <summary>
        /// Stays null until LoadDataForOrganization or StartRefresh assigns it, so the properties
        /// that read it will throw before then.
        /// </summary>
        public Organization organization;
        public Features OrgFeatures { get; private set; }
        /// <summary>
        /// Reads the live connection's configuration when any organization is connected, and the
        /// stored organization's value only when nothing is connected.
        /// </summary>
        public bool UserSettingsForBiometricAuthProperty => OrganizationConnection.Instance?.Configuration.UserSettingsForBiometricAuth ?? organization.UserSettingsForBiometricAuth;
        /// <summary>
        /// Empty string unless the connected organization's id equals this organization's id.
        /// </summary>
        public string ConnectedText => OrganizationConnection.Instance != null && organization.Id== OrganizationConnection.Instance.OrganizationId ? Strings.you_are_connected_to : "";
        public string SpinnerConnectingText => Strings.connecting_to_organization;
        public string SpinnerDisconnectingText => Strings.disconnecting_from_organization;
        public string OrgName => organization.Name;
        public bool OrgShouldSendLocationWithResponse => organization.ShouldSendLocationWithResponse;
        public OrganizationIcon OrgLogo => organization.Icon;
        public string OrgConnectedTime { get; private set; }
        public string OrgVerifiedEmail => organization.VerifiedEmail.Email;
        public bool IsThisOrgConnected => OrganizationConnection.Instance != null && OrganizationConnection.Instance.OrganizationId == organization.Id;
        
        private bool tempUserLocationPreference;
        private bool tempShowDeviceLocationDialog;
        private bool tempSilentPingToggleDefault;
        private bool tempSilentPingRunning;
        private bool tempUserSettingsForBiometricAuth;
        /// <summary>
        /// A single service instance serves every biometric call in this view model.
        /// </summary>
        private UserAuthenticationService authService = new UserAuthenticationService();

        /// <summary>
        /// Fills the disclaimer template with the current tracking interval formatted by
        /// DurationInString, for example 90 minutes becomes "1 hour 30 minutes".
        /// </summary>
        public string LocationDisclaimerText => string.Format(global::Shared.Utils.ResourceManager.location_disclaimer_1, DurationInString(LocationTrackingViewModel.Instance.LocationTrackingIntervalInMinutes));
        public string AuthenticationTypeText
        {
            get
            {
                if (organization.UserAuthMethod == UserAuthenticationMethod.SMARTCARD)
                    return Strings.smart_card;
                else
                    return Strings.username_password;
            }
        }

        /// <summary>
        /// Captured once, when the view model is constructed, so later connects or disconnects do
        /// not change it; the settings methods that use it write to that captured connection's
        /// Configuration.
        /// </summary>
        protected OrganizationConnection connection = OrganizationConnection.Instance;
        public OrganizationInfoViewViewModel(object context) : base(context)
        {
            IsRefreshing = false;
        }

        /// <summary>
        /// Stores the location-sharing switch on the connection's configuration and persists that
        /// configuration through the DAO.
        /// </summary>
        public async Task MarkUserPreferenceFlagAsync(bool switchState)
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            connection.Configuration.UserLocationPreference = switchState;
            await dao.Update(connection.Configuration);
        }

        /// <summary>
        /// Turning on asks for confirmation first: a dialog result of 0 saves the setting through
        /// the auth service, and any other result saves nothing and reports false to the callback.
        /// Turning off first clears the stored biometric preference, if one is set, and then
        /// updates the auth settings.
        /// </summary>
        public async Task UpdateBiometricSettingInDBAsync(bool switchState, Action<bool> handleFirstTimeAuth)
        {
            if (switchState)
            {
                if (await ShowDialogAsync(Strings.enable_biometric_authentication_title, Strings.enable_biometric_authentication_message, new[] { Strings.cancel, Strings.OK }) == 0)
                {
                    await authService.UpdateUserBiometricAuthSettingsAsync(switchState, handleFirstTimeAuth);
                }
                else
                {
                    Logger.Info("User select don't use biometric authentication");
                    handleFirstTimeAuth?.Invoke(false);
                }
            }
            else
            {
                if (DiContainer.Default.Resolve<IUserBiometricAuthentication>().UserPreferenceForBiometricAuth)
                {
                    await DiContainer.Default.Resolve<IUserBiometricAuthentication>().UpdateUserPreferenceForBiometricAuthInDBAsync(false);
                }
                await authService.UpdateUserBiometricAuthSettingsAsync(switchState, handleFirstTimeAuth);
            }
        }

        public async Task<bool> IsAppSupportsBiometricAuthenticationAsync()
        {
            return await authService.IsAppSupportedBiometricAuthentication();
        }

        public async Task<bool> IsBiometricAuthenticationSectionVisible()
        {
            // The biometric section appears only when the app supports biometrics and the
            // organization uses username/password sign-in, so smart-card organizations never show
            // it.
            return (await IsAppSupportsBiometricAuthenticationAsync() && organization.UserAuthMethod == UserAuthenticationMethod.USERNAME_PASSWORD);
        }

        /// <summary>
        /// Without app-level location permission, only the optional dialog callback runs; the
        /// switch handler is not called, so the caller must reset the switch itself.
        /// </summary>
        public async Task CheckLocationAndMarkPreference(bool switchState, Action<bool> SilentSwitchHandling, Action ShowPermissionDisableDialog = null)
        {
            var locationTrackingViewModel = new GeolocatorWrapper();
            if (await locationTrackingViewModel.IsAppLevelLocationPermissionEnabledAsync)
            {
                await SetSilentPingUserSelection(switchState, SilentSwitchHandling);
            }
            else
            {
                ShowPermissionDisableDialog?.Invoke();
            }
        }
        /// <summary>
        /// The callback always receives the state the switch should end in: false when device
        /// location is off while turning on, false when the started and running flags disagree,
        /// otherwise the requested state once it has been saved and applied.
        /// </summary>
        public async Task SetSilentPingUserSelection(bool switchState, Action<bool> SilentSwitchHandling)
        {
            Logger.Verbose("SetSilentPingUserSelection");
            var locationTrackingViewModel = new GeolocatorWrapper();

            // Turning on with geolocation switched off clears the running flags on both the
            // organization and the shared tracking model, so the two do not claim that tracking is
            // active.
            if (!locationTrackingViewModel.IsGeolocationEnabled && switchState)
            {
                await ShowLocationServicesDisabledDialog(Strings.cancel, null);
                organization.LocationTrackingRunning = false;
                LocationTrackingViewModel.Instance.IsLocationTrackingRunning = false ;
                SilentSwitchHandling.Invoke(false);
                return;
            }
            else if(LocationTrackingViewModel.Instance.IsUserStartedLocationTracking != LocationTrackingViewModel.Instance.IsLocationTrackingRunning)
            {
                SilentSwitchHandling.Invoke(false);
                return;
            }
            // Both the user-started flag and the running flag are saved before tracking is started
            // or stopped, so the stored state already matches the request when the tracking call
            // runs.
            var dao = DiContainer.Default.Resolve<IDao>();
            connection.Configuration.UserStartedLocationTracking = switchState;
            connection.Configuration.LocationTrackingRunning = switchState;
            await dao.Update(connection.Configuration);
            if (switchState)
                await LocationTrackingViewModel.Instance.StartOrStopLocationTrackingAsync(connection.Configuration);
            else
                await LocationTrackingViewModel.Instance.StopLocationTrackingAsync();

            SilentSwitchHandling.Invoke(switchState);
        }

        /// <summary>
        /// Turns a minute count into localized text, for example 1 gives "1 minute", 45 gives "45
        /// minutes", 60 gives "1 hour", 120 gives "2 hours" and 150 gives "2 hours 30 minutes".
        /// </summary>
        private string DurationInString(int minutes)
        {
            // The plural is chosen by whole hours, so 60 to 119 minutes use the singular and 120
            // or more use the plural.
            string suffix = minutes / 60 > 1 ? Strings.hours : Strings.hour;

            if (minutes < 60)
            {
                // Zero and negative counts also fall into this branch, so they show as one minute.
                if (minutes < 2)
                {
                    return $"{1} {Strings.minute}";
                }
                return $"{minutes.ToLocalizedNumber()} {Strings.minutes}";
            }
            else
            {
                if (minutes % 60 == 0) return $"{(minutes / 60).ToLocalizedNumber()} {suffix}";
                else return $"{(minutes / 60).ToLocalizedNumber()} {suffix} {(minutes % 60).ToLocalizedNumber()} {Strings.minutes}";
            }
        }

        public void LoadDataForOrganization(Organization organization)
        {
            // The field is assigned before Features is built because the Features constructor
            // reads parent.organization.
            this.organization = organization;
            OrgFeatures = new Features(this);
            SetConnectionTime();
        }

        /// <summary>
        /// Returns true when the disconnect succeeds; any exception is logged through the error
        /// handler and false is returned instead.
        /// </summary>
        public async Task<bool> DisconnectPressed()
        {
            try
            {
                await OrganizationConnection.DisconnectAsync();
                return true;
            }
            catch (Exception ex)
            {
               await  SendLogErrorHandler.HandleAsync(ex);
                return false;
            }
        }

        public async Task DeleteConfirmed()
        {
            var dao = DiContainer.Default.Resolve<IDao>();

            Logger.Info("Deleting Organization from list");
            await DeleteOrganizationAccessTokenRecord();
            // The organization is deleted before the email lookup, so it is not counted among the
            // organizations that share that email.
            await dao.Delete(organization);
            // We should delete the email from database also if no other org is there
            var verifiedMail = organization.VerifiedEmail;
            var organizationsWithCommonMail = await dao.Find<Organization>(o => o.VerifiedEmailId == verifiedMail.Id);
            // The verified email record is removed only when the lookup returns null.
            if (organizationsWithCommonMail == null)
            {
                await dao.Delete(verifiedMail);
            }
        }

        private async Task DeleteOrganizationAccessTokenRecord()
        {
            if (organization != null)
            {
                var dao = DiContainer.Default.Resolve<IDao>();
                // A token record matches on the lower-cased organization code, the IWS id and the
                // user id; the record is deleted only when the lookup returns one.
                var table = await dao.Find<APITokenTable>(x => x.OrgCode == organization.Code.ToLower() && x.IWSID == organization.IwsID && x.UserID == organization.User.UserId);
                if (table!=null)
                   await dao.Delete(table);
            }
        }

        /// <summary>
        /// Leaves the text empty unless this organization is the connected one and a
        /// ConnectedToOrganization event is present; otherwise the first such event's start time is
        /// shown in local format.
        /// </summary>
        private void SetConnectionTime()
        {
            this.OrgConnectedTime = "";
            if (OrganizationConnection.Instance != null)
            {
                if (organization != null && organization.Id == OrganizationConnection.Instance.OrganizationId)
                {
                    var connection = OrganizationConnection.Instance.Events.All.Find(x => x.Type == EventType.ConnectedToOrganization);
                    if (connection != null)
                    {
                        DateTime start = connection.Start;
                        this.OrgConnectedTime = start.ToLocalizedString();
                    }
                }
            }
        }

        public async Task Connect(Action openHomeScreen)
        {
            try
            {
                // Only Android shows text in the busy indicator; on other platforms the indicator
                // runs with an empty message.
                var progressDialogText = "";
                var deviceType = DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>();
                if (deviceType.PlatformName().Equals("Android"))
                {
                    progressDialogText = Strings.connecting_to_organization;
                }
                using (await CreateBusyIndicator(progressDialogText))
                {
                    // Any existing connection, even one to this same organization, needs the user
                    // to confirm a switch before it is closed.
                    if (OrganizationConnection.Instance != null)
                    {
                        var confirm = await ShowConfirmDialogAsync(
                            new SwitchOrganizationDialogModel(OrganizationConnection.Instance.Configuration.Name, organization.Name));

                        if (confirm == false)
                        {
                            return;
                        }

                        // The switch flag is raised before the disconnect, so the paired-device
                        // code sees the switch state while the disconnect runs.
                        PairedDeviceViewModel.Instance.ComingFromSwitchFlow = true;
                        await OrganizationConnection.DisconnectAsync();
                    }

                    // Login must finish before ConnectAsync, and the home screen opens only after
                    // both succeed; an exception skips it and is logged.
                    await organization.Login();
                    await OrganizationConnection.ConnectAsync(organization);
                    openHomeScreen();
                }
            }
            catch (Exception ex)
            {
                SendLogErrorHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Pull-to-refresh is offered only for the connected organization and only while no refresh
        /// is running.
        /// </summary>
        public bool IsPullToRefreshEnabled => IsThisOrgConnected && !IsRefreshing;
        public bool IsRefreshing { get; private set; }
        /// <summary>
        /// The method is async void, so callers cannot await it and learn that it has finished only
        /// through onRefreshFinished. That callback runs in the finally block, after success or
        /// failure.
        /// </summary>
        public async void StartRefresh(Action onRefreshFinished, Organization org = null)
        {
            IsRefreshing = true;

            try
            {
                Logger.Info($"Refreshing organization details");
                // This needs a live connection; when there is none, the null access throws and the
                // catch handler deals with it.
                await OrganizationConnection.Instance.RefreshConfigurationAsync();

                // The five user-side flags are read from the old object before it is replaced, so
                // the refreshed configuration does not overwrite the user's local choices.
                tempUserLocationPreference = organization.UserLocationPreference;
                tempShowDeviceLocationDialog = organization.ShowDeviceLocationDialog;
                tempSilentPingToggleDefault = organization.UserStartedLocationTracking;
                tempSilentPingRunning = organization.LocationTrackingRunning;
                tempUserSettingsForBiometricAuth = organization.UserSettingsForBiometricAuth;
                // When no organization is passed in, the refreshed configuration of the live
                // connection becomes the shown organization.
                organization = org == null ? OrganizationConnection.Instance.Configuration : org;
                organization.UserLocationPreference = tempUserLocationPreference;
                organization.ShowDeviceLocationDialog= tempShowDeviceLocationDialog;
                organization.UserStartedLocationTracking = tempSilentPingToggleDefault;
                organization.LocationTrackingRunning = tempSilentPingRunning;
                organization.UserSettingsForBiometricAuth= tempUserSettingsForBiometricAuth;
                Logger.Info($"Finished Refreshing organization details Successfully");
                LoadDataForOrganization(organization);
            }
            catch (Exception ex)
            {
                ErrorHandler.Handle(ex);
            }
            finally
            {
                IsRefreshing = false;
                onRefreshFinished();
            }
        }

        /// <summary>
        /// Holds a snapshot of feature flags taken when the object is built; a later refresh
        /// creates a new instance through LoadDataForOrganization.
        /// </summary>
        public class Features
        {
            public string AlertsText => Strings.alerts;
            public string MapText => Strings.map;
            public string CheckInText
            {
                get
                {
                    if (!IsCheckoutFeatureSupported)
                    {
                        return Strings.check_in;
                    }
                    else
                    {
                        return Strings.check_in_check_out;
                    }
                }
            }
            public string TrackMeText => Strings.track_me;
            public string ReportsText => Strings.reports;
            public string EmergenciesText => Strings.emergencies;
            public string PublishText => Strings.alert_publishing;
            public string CollaborationText => Strings.collaboration_screen_title;
            public string AuthenticationTypeText => Strings.authentication_type;
            public string MyProfileText => Strings.my_profile_Edit;

            /// <summary>
            /// The array is rebuilt on every read as pairs of label and enabled state. Alerts
            /// always comes first, and the map, collaboration, authentication-type and profile rows
            /// appear only when their conditions hold.
            /// </summary>
            public Tuple<string, bool>[] OrderedList
            {
                get
                {
                    var listOfFeatures = new List<Tuple<string, bool>>();
                    listOfFeatures.Add(Tuple.Create(AlertsText, IsAlertsEnabled));
                    if (PlatformFeaturesExtensions.IsMapFeatureEnabled() && SsaObjects.IsSsaEnabled())
                        listOfFeatures.Add(Tuple.Create(MapText, IsMapEnabled));
                    listOfFeatures.Add(Tuple.Create(EmergenciesText, IsEmergenciesEnabled));
                    listOfFeatures.Add(Tuple.Create(ReportsText, IsReportsEnabled));
                    listOfFeatures.Add(Tuple.Create(CheckInText, IsCheckInEnabled));
                    listOfFeatures.Add(Tuple.Create(TrackMeText, IsTrackMeEnabled));
                    listOfFeatures.Add(Tuple.Create(PublishText, IsPublishEnabled)); 
                    if (IsCollaborationFeatureEnabled)
                        listOfFeatures.Add(Tuple.Create(CollaborationText, IsCollaborationEnabled));
                    // For operators, the authentication-type row is added with its flag set to
                    // true.
                    if (IsUserIsAnOperator)
                        listOfFeatures.Add(Tuple.Create(AuthenticationTypeText, IsUserIsAnOperator));
                    if (IsMyProfileSupported)
                        listOfFeatures.Add(Tuple.Create(MyProfileText, IsMyProfileEnabled));
                    return listOfFeatures.ToArray();
                }
            }

            /// <summary>
            /// Alerts cannot be switched off, so its row is always enabled.
            /// </summary>
            public bool IsAlertsEnabled { get { return true; } }

            public bool IsMapEnabled { get; private set; }
            public bool IsCheckInEnabled { get; private set; }
            public bool IsTrackMeEnabled { get; private set; }
            public bool IsReportsEnabled { get; private set; }
            public bool IsEmergenciesEnabled { get; private set; }
            public bool IsPublishEnabled { get; private set; }
            public bool IsCollaborationEnabled { get; private set; }
            public bool IsUserIsAnOperator { get; private set; }
            public bool IsCheckoutFeatureSupported { get; private set; }
            public bool IsMyProfileEnabled { get; private set; }
            public bool IsMyProfileSupported { get; private set; }

            public Features(OrganizationInfoViewViewModel parent)
            {
                IsCheckInEnabled = parent.organization.IsCheckInEnabled;
                IsTrackMeEnabled = parent.organization.IsTrackMeEnabled;
                IsReportsEnabled = parent.organization.IsReportsEnabled;
                IsEmergenciesEnabled = parent.organization.IsEmergencyEnabled;
                IsPublishEnabled = parent.organization.IsPublishingEnabled;
                // Because && binds tighter than ||, the map counts as enabled when the platform
                // map and the organization map are both on, or when any of check-in, track-me,
                // reports or emergencies is on. For example, with the platform map off and reports
                // on, it is still true.
                IsMapEnabled = PlatformFeaturesExtensions.IsMapFeatureEnabled() && parent.organization.IsMapEnabled || (IsCheckInEnabled || IsTrackMeEnabled || IsReportsEnabled) || IsEmergenciesEnabled;
                // When collaboration is unavailable on this device, IsCollaborationEnabled stays
                // at its default of false.
                if (IsCollaborationFeatureEnabled)
                    IsCollaborationEnabled = parent.organization.IsCollaborationEnabled;
                IsUserIsAnOperator = parent.organization.User.IsOperator;
                IsCheckoutFeatureSupported = parent.organization.IsCheckoutFeatureSupported;
                IsMyProfileSupported = parent.organization.IsMyProfileSupported;
                IsMyProfileEnabled = parent.organization.IsMyProfilePageEnabled;
            }

            /// <summary>
            /// Resolves the device service on every read and returns false on tablets or on
            /// platforms without collaboration support.
            /// </summary>
            private bool IsCollaborationFeatureEnabled
            {
                get
                {
                    var device = DiContainer.Default.Resolve<IExternalAppServices>();
                    bool isTablet = device.IsTablet();
                    if (!PlatformFeaturesExtensions.IsCollaborationSupported() || isTablet)
                    {
                        return false;
                    }
                    return true;
                }
            }            
        }
    }
}
