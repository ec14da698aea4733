/*
 * Long polls the organization's mobile configuration and keeps the stored Organization row
 * current. Init seeds the checkpoint from the stored settings and publishes them through the
 * callback before any request. Each new configuration is mapped into a fresh Organization. That
 * object keeps the local id, reuses or downloads the logo and takes the PSS URL from local state.
 * It also carries over locally held flags from the previous settings. It is then saved and
 * published, ended location tracking alerts and schedules are purged, and the response checkpoint
 * is returned for the next request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Services;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Pollers
{
    public class OrganizationConfigurationPoller : LongPoller<RemoteMobileConfiguration>
    {
        private readonly IDao dao;
        /// <summary>
        /// The current settings; replaced by each handled response, so the next response copies its
        /// local flags from the last saved object.
        /// </summary>
        private Organization settings;
        private readonly Action<Organization> onNewConfiguration;
        private readonly OrganizationService organizationService;        
        /// <summary>
        /// Scratch fields holding the previous settings' local values while settings is swapped for
        /// the new object.
        /// </summary>
        private UserAuthenticationMethod tempPrevUserAuthMethod;
        private CheckinCheckoutStatus tempCheckinCheckoutStatus;        
        private bool tempUserLocationPreference;
        private bool tempShowDeviceLocationDialog;        
        private bool tempUserStartedSilentPing;        
        private bool tempFirstTimeSilentPingDialogDisplayed;        
        private bool tempPrevIsSilentPingEnabledForVPS;        
        private bool tempAdminPreferenceValue;        
        private bool tempPrevSendLocationWithResponse;        
        private bool tempUserSettingsForBiometricAuth;        
        private bool tempUserPrefForBiometricAuth;
        private bool tempIsCheckoutFeatureSupported;
        private readonly ErrorHandler errorHandler = ErrorHandler.LoggingErrorHandler;
        /// <summary>
        /// False makes InitAsync return RefreshAfterLaunchFromKill instead of a random wait.
        /// </summary>
        private readonly bool isNewRegistration = true;

        public OrganizationConfigurationPoller(AuthorizedPssServer server,
                                               Organization organization,
                                               Action<Organization> onNewConfiguration,
                                               bool isNewRegistration)
            : base(server, organization.GetConfigurationInterval)
        {
            this.onNewConfiguration = onNewConfiguration;
            dao = DiContainer.Default.Resolve<IDao>();            
            organizationService = new OrganizationService(organization.User, organization.RemotePssUrl);
            settings = organization;
            this.isNewRegistration = isNewRegistration;
        }

        protected override Task<InitResult> InitAsync()
        {
            Logger.Info("Configuration Poller started for Organization");
            // The first request sends the checkpoint saved with the last handled configuration.
            SetCheckpoint(settings.Checkpoint);            
            onNewConfiguration.Invoke(settings);
            if(isNewRegistration)
            {
                return Task.FromResult(InitResult.WaitRandomTime);
            }
            return Task.FromResult(InitResult.RefreshAfterLaunchFromKill);
        }

        protected override async Task<RemoteResponse<RemoteMobileConfiguration>> GetAsync(AuthorizedPssServer server,
                                                                                          long checkpoint,
                                                                                          CancellationToken token)
        {
            var parameters = new Dictionary<string, object>
            {
                { "checkpoint", checkpoint },
            };
            return await server.GetAsync<RemoteMobileConfiguration>("/api/configurations/{checkpoint}", parameters, token);
        }

        private async Task UpdateOrgIconAsync(Organization oldOrg, Organization newOrg, CancellationToken token)
        {
            // No logo id leaves whatever icon Map set on the new settings and skips any download.
            if (string.IsNullOrEmpty(newOrg.LogoId))
            {
                return;
            }

            // A matching media id reuses the stored icon, e.g. old MediaId abc and new LogoId abc
            // avoid a download; a different id leaves Icon to be fetched.
            if (oldOrg.Icon != null && string.Equals(oldOrg.Icon.MediaId, newOrg.LogoId))
            {
                newOrg.Icon = oldOrg.Icon;
            }

            if (newOrg.Icon == null)
            {
                try
                {                    
                    newOrg.Icon = await organizationService.DownloadOrgIconAsync(newOrg.LogoId, token);
                }                
                catch (GarvaRelException e)
                {
                    ErrorHandler.LoggingErrorHandler.Handle(e);
                }
            }
        }

        protected override async Task<long> HandleResponseAsync(RemoteResponse<RemoteMobileConfiguration> response,
                                                                CancellationToken token)
        {
            // A missing configuration returns 0 and leaves settings, the database and subscribers
            // untouched.
            if (response.Result == null || response.Result.MobileConfiguration == null)
            {
                return 0;
            }
            RemoteInnerMobileConfiguration remote = response.Result.MobileConfiguration;
            Logger.Info("Org config received: IWS ID: " + remote.Settings.IwsId + " and VPS ID: " + remote.Settings.VpsResource.VpsId);
            Organization newSettings = remote.Settings.Map(settings.VerifiedEmail, settings.User);
            newSettings.Checkpoint = remote.Checkpoint;
            // The local Id is copied so the saved object keeps the same identity as the one it
            // replaces.
            newSettings.Id = settings.Id;
            await UpdateOrgIconAsync(settings, newSettings, token);
            // These values are taken from the old settings, not from the mapped server data: each
            // is saved here and written onto the new object after the swap below.
            tempUserLocationPreference = settings.UserLocationPreference;
            tempShowDeviceLocationDialog = settings.ShowDeviceLocationDialog;
            tempUserStartedSilentPing = settings.UserStartedLocationTracking;
            tempFirstTimeSilentPingDialogDisplayed = settings.FirstTimeLocationTrackingDialogDisplayed;
            tempPrevIsSilentPingEnabledForVPS = settings.PrevIsLocationTrackingEnabledForVPS;
            tempAdminPreferenceValue = settings.PrevLocationTrackingAdminPreference;
            tempPrevSendLocationWithResponse = settings.PrevSendLocationWithResponse;
            tempUserSettingsForBiometricAuth = settings.UserSettingsForBiometricAuth;
            tempUserPrefForBiometricAuth = settings.UserPrefForBiometricAuth;
            tempPrevUserAuthMethod = settings.PrevUserAuthMethod;
            tempCheckinCheckoutStatus = settings.CheckinCheckoutStatus;
            tempIsCheckoutFeatureSupported = settings.IsCheckoutFeatureSupported;
            settings = newSettings;
            // The URL comes from local state, not the response; GetPssUrl decides which source
            // wins.
            settings.RemotePssUrl = await GetPssUrl();    
            settings.UserLocationPreference = tempUserLocationPreference;
            settings.ShowDeviceLocationDialog = tempShowDeviceLocationDialog;
            settings.UserStartedLocationTracking = tempUserStartedSilentPing;
            settings.FirstTimeLocationTrackingDialogDisplayed = tempFirstTimeSilentPingDialogDisplayed;
            settings.PrevIsLocationTrackingEnabledForVPS = tempPrevIsSilentPingEnabledForVPS;
            settings.PrevLocationTrackingAdminPreference = tempAdminPreferenceValue;
            settings.PrevSendLocationWithResponse = tempPrevSendLocationWithResponse;
            settings.UserSettingsForBiometricAuth = tempUserSettingsForBiometricAuth;
            settings.UserPrefForBiometricAuth = tempUserPrefForBiometricAuth;
            settings.PrevUserAuthMethod = tempPrevUserAuthMethod;
            settings.CheckinCheckoutStatus = tempCheckinCheckoutStatus;
            settings.IsCheckoutFeatureSupported = tempIsCheckoutFeatureSupported;
            // Saved before the callback so subscribers see settings already stored.
            await dao.InsertOrReplace(settings);
            onNewConfiguration.Invoke(settings);
            //Clear ended Location Tracking Alerts and schedules
            await UpdateDB.DeletePurgeEndedAlerts();
            await UpdateDB.DeletePurgeEndedSchedules();
            // Returns this configuration's checkpoint, the same value stored on
            // settings.Checkpoint, so the next GetAsync asks from there.
            return response.Result.MobileConfiguration.Checkpoint;
        }

        private async Task<string> GetPssUrl()
        {
            // The active organization's stored URL wins; an active id of 0 or an empty stored URL
            // falls back to the global Settings URL, e.g. id 0 always uses
            // Settings.Instance.RemotePssUrl.
            string remotePss = "";
            if (Settings.Instance.ActiveOrganizationId != 0)
            {
                remotePss = (await dao.Find<Organization>(Settings.Instance.ActiveOrganizationId)).RemotePssUrl;
            }
            if (string.IsNullOrEmpty(remotePss))
            {
                remotePss = Settings.Instance.RemotePssUrl;
            }
            return remotePss;
        }

        protected override void HandleError(Exception e)
        {
            errorHandler.Handle(e, Error.UnknownGeneric);
        }
    }
}
