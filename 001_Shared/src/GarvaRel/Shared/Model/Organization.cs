/*
 * Holds one organization's configuration for the signed-in user and the local state kept per
 * organization. Raw JSON text columns are stored, and typed dictionaries are rebuilt from them on
 * load. Feature switches, flags, intervals and tokens are read from those dictionaries with
 * fallbacks when keys are missing. Registration logs the user in, downloads the configuration and
 * icon, and inserts the row. The insert and load callbacks keep the linked VerifiedEmail id and
 * the single OrganizationIcon row in step with the organization. OrganizationIcon stores the icon
 * file with a media id to compare versions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Db;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using SQLite;
using UserAuthenticationMethod = GarvaRel.Shared.Utils.UserAuthenticationMethod;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// The unique email_code_idx spans VerifiedEmailId and Code, so each verified email can hold
    /// one row per organization code.
    /// </summary>
    [Table("organization")]
    public class Organization : EntityWithAssociations
    {
        public bool ShowDeviceLocationDialog { get; set; } = true;
        public bool UserPrefForBiometricAuth { get; set; } = true;
        private bool prevSendLocationWithResponse;
        private CheckinCheckoutStatus checkinCheckoutStatus;
        private UserAuthenticationMethod prevUserAuthMethod;
        private bool userStartedSilentPing;
        private bool firstTimeSilentPingDialogDisplayed;
        private bool prevEnforcedSilentPingAdminPreference;
        private bool prevIsSilentPingEnabledForVPS;
        public Organization() : base()
        {
        }

        /// <summary>
        /// Starts with empty feature, flag and settings dictionaries so the property getters below
        /// can read them before any configuration is loaded.
        /// </summary>
        public Organization(VerifiedEmail verifiedEmail, OrganizationUser user) : this()
        {
            VerifiedEmail = verifiedEmail;
            User = user;

            this.MobileFeatures = new Dictionary<string, bool>();
            this.MobileFlags = new Dictionary<string, bool>();
            this.OtherSettings = new Dictionary<string, string>();
        }

        [Ignore]
        public VerifiedEmail VerifiedEmail { get; private set; }
        [Indexed(Name = "email_code_idx", Order = 1, Unique = true)]
        public int VerifiedEmailId { get; set; }

        public string DebugEmailAddress { get; set; }

        public int DefaultPhotoQuality { get; set; }
        public int DefaultVideoQuality { get; set; }
        /// <summary>
        /// Only a stored value of 1 means Low; 0 or any other number gives High.
        /// </summary>
        public MediaQuality PhotoQuality { get { return DefaultPhotoQuality == 1 ? MediaQuality.Low : MediaQuality.High; } }
        public MediaQuality VideoQuality { get { return DefaultVideoQuality == 1 ? MediaQuality.Low : MediaQuality.High; } }

        public string IwsBaseUrl { get; set; }
        public string IwsVersion { get; set; }
        public string IwsID { get; set; }
        public string VpsId { get; set; }
        [Ignore]
        public Dictionary<string, bool> MobileFeatures { get; set; }
        /// <summary>
        /// Each Raw property is the stored column; its getter serializes the dictionary and its
        /// setter rebuilds it, so the typed dictionaries are what the rest of the class reads.
        /// </summary>
        public string MobileFeaturesRaw { get { return JsonConvert.SerializeObject(MobileFeatures); } set { MobileFeatures = JsonConvert.DeserializeObject<Dictionary<string, bool>>(value); } }
        [Ignore]
        public Dictionary<string, bool> MobileFlags { get; set; }
        /// <summary>
        /// An empty or null stored value yields a fresh flag set with AllowUpdateLocation false.
        /// Any value then gets SendLocationWithResponse true and UserChoice false added when those
        /// keys are missing, so, for example, "{}" becomes a set holding those two keys.
        /// </summary>
        public string MobileFlagsRaw { get { return JsonConvert.SerializeObject(MobileFlags); } set { if (!string.IsNullOrEmpty(value)) { MobileFlags = JsonConvert.DeserializeObject<Dictionary<string, bool>>(value); } else { MobileFlags = new Dictionary<string, bool>(); MobileFlags.Add("AllowUpdateLocation", false); }
                    if (!MobileFlags.ContainsKey("SendLocationWithResponse")) { MobileFlags.Add("SendLocationWithResponse", true); }
                    if (!MobileFlags.ContainsKey("UserChoice")) { MobileFlags.Add("UserChoice", false); }
                } }
        [Ignore]
        public Dictionary<string, string> OtherSettings { get; set; }
        public string OtherSettingsRaw { get { return JsonConvert.SerializeObject(OtherSettings); } set { OtherSettings = JsonConvert.DeserializeObject<Dictionary<string, string>>(value); } }

        /// <summary>
        /// Missing, empty or non-numeric settings fall back to the default. For example, "30" gives
        /// 30, while "abc" or an absent key gives defaultValue.
        /// </summary>
        private int GetInterval(string key, int defaultValue)
        {
            string sspRecurTime;
            if (!OtherSettings.TryGetValue(key, out sspRecurTime) || string.IsNullOrEmpty(sspRecurTime))
            {
                return defaultValue;
            }

            int timeInterval;
            if (!int.TryParse(sspRecurTime, out timeInterval))
            {
                return defaultValue;
            }

            return timeInterval;
        }

        private TimeSpan GetSecondsInterval(string key, TimeSpan defaultValue)
        {
            return TimeSpan.FromSeconds(GetInterval(key, (int)defaultValue.TotalSeconds));
        }

        /// <summary>
        /// The default is converted to whole minutes and back. DefaultLongInterval of one day
        /// becomes 1440 and then 1440 minutes, while a setting of "30" gives 30 minutes.
        /// </summary>
        private TimeSpan GetMinutesInterval(string key, TimeSpan defaultValue)
        {
            return TimeSpan.FromMinutes(GetInterval(key, (int)defaultValue.TotalMinutes));
        }

        public static readonly TimeSpan DefaultLongInterval = TimeSpan.FromDays(1);
        private static readonly TimeSpan DefaultShortInterval = TimeSpan.FromSeconds(45);

        /// <summary>
        /// Alert and SSA object polling read their setting as seconds and default to 45 s; the
        /// three below read minutes and default to one day.
        /// </summary>
        public TimeSpan GetAlertsInterval { get { return GetSecondsInterval("DefaultGetAlertsWithArchivedRecuringTime", DefaultShortInterval); } }
        public TimeSpan GetSsaObjectsInterval { get { return GetSecondsInterval("DefaultSsaObjectsRecuringTime", DefaultShortInterval); } }
        public TimeSpan GetConfigurationInterval { get { return GetMinutesInterval("DefaultConfigurationRecuringTime", DefaultLongInterval); } }
        public TimeSpan GetCategoriesInterval { get { return GetMinutesInterval("DefaultCategoriesRecuringTime", DefaultLongInterval); } }
        public TimeSpan GetAlertPurgeInterval { get { return GetMinutesInterval("DefaultAlertPurgeTime", DefaultLongInterval); } }

        public int TrackingInterval { get; set; }
        public string EmergencyContactNumber { get; set; }
        public string LogoId { get; set; }
        [Ignore]
        public OrganizationUser User { get; set; }
        public string UserRaw { get { return JsonConvert.SerializeObject(User); } set { User = JsonConvert.DeserializeObject<OrganizationUser>(value); } }
        [Ignore]
        public OrganizationIcon Icon { get; set; }

        public string Name { get; set; }
        public long Checkpoint { get; set; }
        [Indexed(Name = "email_code_idx", Order = 2, Unique = true)]
        public string Code { get { return OtherSettings["OrgnizationToken"]; } set { } }
        public string ConfigIwsAccessToken
        {
            // A missing key or an empty stored token both return an empty string, never null.
            get { if (OtherSettings.ContainsKey("IwsAccessToken")) { string accessToken; if (!OtherSettings.TryGetValue("IwsAccessToken", out accessToken) || string.IsNullOrEmpty(accessToken)) { return ""; } return accessToken; } return ""; }
        }

        public string ConfigIwsRefreshToken
        {
            get {
                if (OtherSettings.ContainsKey("IwsRefreshToken")) { string refreshToken; if (!OtherSettings.TryGetValue("IwsRefreshToken", out refreshToken) || string.IsNullOrEmpty(refreshToken)) { return ""; } return refreshToken; } return ""; }
        }

        public bool IsUpdateLocationAllowed
        {
            get
            {
                bool isAllowed = false;
                // A missing AllowUpdateLocation flag means not allowed; this also controls
                // EmergencyLocationTimeouts.
                if (MobileFlags.TryGetValue("AllowUpdateLocation", out isAllowed))
                {
                    return isAllowed;
                }
                return false;
            }
        }

        public bool ShouldSendLocationWithResponse
        {
            get
            {
                bool shouldSendLocationWithResponse = true;
                // A missing flag means locations are sent with responses, unlike UserChoice and
                // IsUpdateLocationAllowed, which default to false.
                if (MobileFlags.TryGetValue("SendLocationWithResponse", out shouldSendLocationWithResponse))
                {
                    return shouldSendLocationWithResponse;
                }
                return true;
            }
        }

        public bool PrevSendLocationWithResponse
        {
            get
            {
                return prevSendLocationWithResponse;
            }
            set
            {
                prevSendLocationWithResponse = value;
            }
        }

        public bool UserLocationPreference { get; set; }

        public bool UserSettingsForBiometricAuth { get; set; }

        public CheckinCheckoutStatus CheckinCheckoutStatus
        {
            get { return checkinCheckoutStatus; }
            set { checkinCheckoutStatus = value; }
        }

        public bool IsCheckoutFeatureSupported { get; set; }

        public UserAuthenticationMethod PrevUserAuthMethod
        {
            get
            {
                return prevUserAuthMethod;
            }
            set
            {
                prevUserAuthMethod = value;
            }
        }

        /// <summary>
        /// Requires a non-password primary method and "ATUSR" as the second comma-separated Auth
        /// entry. For example, "CAC, atusr" gives true, while "CAC" alone or "ATUSR,CAC" gives
        /// false.
        /// </summary>
        [Ignore]
        public bool HasFallBackAuthentication
        {
            get {
                if (UserAuthMethod == UserAuthenticationMethod.USERNAME_PASSWORD)
                {
                    return false;
                }
                string authConfig;
                if (OtherSettings.TryGetValue("Auth", out authConfig))
                {
                    string[] authMethods = authConfig.Split(',');
                    if (authMethods.Length > 1 && authMethods[1].Trim().ToUpper().Equals("ATUSR"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// SMARTCARD is chosen when any comma-separated Auth entry equals "CAC" in any letter case;
        /// an absent, empty or CAC-free setting falls back to USERNAME_PASSWORD.
        /// </summary>
        [Ignore]
        public UserAuthenticationMethod UserAuthMethod
        {
            get
            {
                if (this.OtherSettings.ContainsKey("Auth"))
                {
                    string authConfigs;
                    if (!this.OtherSettings.TryGetValue("Auth", out authConfigs) ||
                        string.IsNullOrEmpty(authConfigs))
                    {
                        return UserAuthenticationMethod.USERNAME_PASSWORD;
                    }
                    else
                    {
                        string[] authMethods = authConfigs.Split(',');
                        foreach (var auth in authMethods)
                        {
                            if (auth.ToUpper().Equals("CAC"))
                            {
                                return UserAuthenticationMethod.SMARTCARD;
                            }
                        }
                    }
                    
                }
                return UserAuthenticationMethod.USERNAME_PASSWORD;
            }
        }

        public bool UserStartedLocationTracking
        {
            get
            {
                return userStartedSilentPing;
            }
            // Setting the user's choice also sets LocationTrackingRunning to the same value, so
            // the two only differ when LocationTrackingRunning is set on its own later.
            set
            {
                userStartedSilentPing = value;
                this.LocationTrackingRunning = value;
            }
        }

        public bool LocationTrackingRunning { get; set; }

        public bool FirstTimeLocationTrackingDialogDisplayed
        {
            get
            {
                return firstTimeSilentPingDialogDisplayed;
            }
            set
            {
                firstTimeSilentPingDialogDisplayed = value;
            }
        }

        public bool PrevLocationTrackingAdminPreference
        {
            get
            {
                return prevEnforcedSilentPingAdminPreference;
            }
            set
            {
                prevEnforcedSilentPingAdminPreference = value;
            }
        }

        public bool PrevIsLocationTrackingEnabledForVPS
        {
            get
            {
                return prevIsSilentPingEnabledForVPS;
            }
            set
            {
                prevIsSilentPingEnabledForVPS = value;
            }
        }

        public bool IsPersonalAlertButtonEnabledForVPS
        {
            get
            {
                bool isPersonalAlertButtonEnabled = true;
                // A missing EnablePersonalAlertButton flag leaves the button enabled; a missing
                // EnableJailbreak flag, below, leaves the alert off.
                if (this.MobileFlags.ContainsKey("EnablePersonalAlertButton"))
                {
                    this.MobileFlags.TryGetValue("EnablePersonalAlertButton", out isPersonalAlertButtonEnabled);
                    return isPersonalAlertButtonEnabled;
                }
                else
                {
                    return isPersonalAlertButtonEnabled;
                }
            }
        }

        public bool UserChoice
        {
            get
            {
                bool userChoice = true;
                if (MobileFlags.TryGetValue("UserChoice", out userChoice))
                {
                    return userChoice;
                }
                return false;
            }
        }

        public bool IsJailbreakEnabledForVPS
        {
            get
            {
                bool canShowJailbreakAlert = false;
                if (this.MobileFlags.ContainsKey("EnableJailbreak"))
                {
                    this.MobileFlags.TryGetValue("EnableJailbreak", out canShowJailbreakAlert);
                    return canShowJailbreakAlert;
                }
                else
                {
                    return canShowJailbreakAlert;
                }
            }
        }
        public bool isSettingsClicked { get; set; }

        /// <summary>
        /// Waits 10 seconds for a location normally and 30 seconds once isSettingsClicked is set.
        /// </summary>
        public TimeSpan AlertResponseLocationTimeout
        {
            get
            {
                if (!isSettingsClicked)
                    return TimeSpan.FromSeconds(10);
                else
                    return TimeSpan.FromSeconds(30);
            }
        }
        public int ReportLocationDesiredAccuracy { get { return 100; } }
        public int AlertResponseLocationDesiredAccuracy { get { return 100; } }
        public int CheckinLocationDesiredAccuracy { get { return 40; } }
        public TimeSpan CheckinLocationTimeout { get { return TimeSpan.FromSeconds(60); } }
        public int EmergencyLocationDesiredAccuracy { get { return 40; } }
        /// <summary>
        /// Attempts are listed in order. Without update permission there is one 2-second attempt;
        /// with it there is a 5-second attempt followed by a 60-second one.
        /// </summary>
        public TimeSpan[] EmergencyLocationTimeouts
        {
            get
            {
                if (!IsUpdateLocationAllowed)
                {
                    return new[] { TimeSpan.FromSeconds(2) };
                }
                return new[] { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(60) };
            }
        }
        public TimeSpan ReportLocationTimeout { get { return TimeSpan.FromSeconds(60); } }

        public bool IsEmergencyEnabled { get { return isFeatureEnabled("Emergency"); } }
        public bool IsMapEnabled { get { return false; } }
        public bool IsCheckInEnabled { get { return isFeatureEnabled("CheckIn"); } }
        /// <summary>
        /// Either the "TrackMe" or the older "Tracking" feature key turns tracking on.
        /// </summary>
        public bool IsTrackMeEnabled { get { return isFeatureEnabled("TrackMe") || isFeatureEnabled("Tracking"); } }
        public bool IsReportsEnabled { get { return isFeatureEnabled("Report"); } }
        public bool IsPublishingEnabled { get { return isFeatureEnabled("Publishing"); } }
        public bool IsCollaborationEnabled { get { return isFeatureEnabled("Collaboration"); } }
        public bool IsMyProfilePageEnabled { get { return isFeatureEnabled("MyProfilePage"); } }
        /// <summary>
        /// Only checks that the key exists; IsMyProfilePageEnabled also needs its value to be true.
        /// </summary>
        public bool IsMyProfileSupported
        {
            get
            {
                if (this.MobileFeatures.ContainsKey("MyProfilePage"))
                {
                    return true;
                }
                return false;
            }
        }
        public bool IsUserAuthenticationCertificateEnable
        {
            get
            {
                return true;
            }
        }

        public bool AreCategoriesNeeded { get { return IsCheckInEnabled || IsReportsEnabled || IsEmergencyEnabled; } }

        public string RemotePssUrl { get; set; }

        /// <summary>
        /// With defaultValue true a missing key counts as enabled; otherwise the key must exist and
        /// be true. Every caller here uses the default of false.
        /// </summary>
        private bool isFeatureEnabled(string key, bool defaultValue = false)
        {
            if (defaultValue && !this.MobileFeatures.ContainsKey(key))
            {
                return true;
            }
            return this.MobileFeatures.ContainsKey(key) && this.MobileFeatures[key];
        }

        /// <summary>
        /// Login
        /// </summary>
        /// <returns>The login.</returns>
        /// <param name="email">Email.</param>
        /// <param name="token">Token.</param>
        public async Task Login(VerifiedEmail email = null, CancellationToken token = default(CancellationToken))
        {
            if (email != null)
            {
                // save updated email if any
                this.VerifiedEmail = email;
            }
            // Logs in with the stored or newly supplied email and this organization's Code, then
            // saves the new user and the current remote server URL back to the row.
            User = await OrganizationUser.Login(VerifiedEmail, Code, token);
            this.RemotePssUrl = Settings.Instance.RemotePssUrl;
            await DiContainer.Default.Resolve<IDao>().Update(this);
        }

        /// <summary>
        /// Register the specified email.
        /// </summary>
        /// <returns>The register.</returns>
        /// <param name="email">Email.</param>
        /// <param name="token">Token.</param>
        public static async Task<Organization> RegisterAsync(VerifiedEmail email, CancellationToken token = default(CancellationToken))
        {
            // This overload logs in without an organization code; the other passes orgCode
            // through. Both then share RegisterAndSaveAsync.
            var user = await OrganizationUser.Login(email, token);
            return await RegisterAndSaveAsync(email, user, token);
        }

        /// <summary>
        /// Register the specified email nad org code.
        /// </summary>
        /// <returns>The register.</returns>
        /// <param name="email">Email.</param>
        /// <param name="orgCode">Org code.</param>
        /// <param name="token">Token.</param>
        public static async Task<Organization> RegisterAsync(VerifiedEmail email, string orgCode, CancellationToken token = default(CancellationToken))
        {
            var user = await OrganizationUser.Login(email, orgCode, token);
            return await RegisterAndSaveAsync(email, user, token);
        }

        /// <summary>
        /// Registers and then saves to the DB
        /// </summary>
        /// <returns>The and save.</returns>
        /// <param name="email">Email.</param>
        /// <param name="user">User.</param>
        /// <param name="token">Token.</param>
        private static async Task<Organization> RegisterAndSaveAsync(VerifiedEmail email, OrganizationUser user, CancellationToken token)
        {
            // A failed login that returns no user yields null instead of an organization, and
            // nothing is saved.
            if (user == null)
            {
                return null;
            }

            var service = new OrganizationService(user, Settings.Instance.RemotePssUrl);
            var org = await service.GetOrganizationConfigurationAsync(email, 0, token);
            org.RemotePssUrl = Settings.Instance.RemotePssUrl;
            // A failed icon download is only logged; the organization is still inserted, and with
            // Icon null AfterInsert removes any stored icons for it.
            try
            {
                // org logo
                org.Icon = await service.DownloadOrgIconAsync(org.LogoId, token);
            }
            catch (Exception x)
            {
                Logger.Error(new LoggerParams().WithExcpetion(x).WithMessage("Failed to download org icon with id " + org.LogoId));
            }

            await DiContainer.Default.Resolve<IDao>().Insert(org);

            return org;
        }

        /// <summary>
        /// call backs
        /// </summary>
        /// <param name="db">Db.</param>
        public override void BeforeInsert(ISQLiteConnectionWrapper db)
        {
            // Copies the linked email's id into the indexed column, so VerifiedEmail must be set
            // before insert.
            this.VerifiedEmailId = this.VerifiedEmail.Id;
        }

        public override void AfterInsert(ISQLiteConnectionWrapper db)
        {
            base.AfterInsert(db);
            // save associated icons
            if (Icon != null)
            {
                // Removes every other icon of this organization before saving the current one, so
                // only one icon row per organization remains.
                db.DeleteAll<OrganizationIcon>(i => i.OrganizationId == Id && i.Id != Icon.Id);
                Icon.OrganizationId = Id;
                db.InsertOrReplace<OrganizationIcon>(Icon);
            }
            else
            {
                db.DeleteAll<OrganizationIcon>(i => i.OrganizationId == Id);
            }
        }

        public override void AfterDelete(ISQLiteConnectionWrapper db)
        {
            if (Icon != null)
            {
                db.Delete<OrganizationIcon>(Icon);
            }
            base.AfterDelete(db);
        }

        public override void AfterLoad(ISQLiteConnectionWrapper db)
        {
            base.AfterLoad(db);

            // Rebuilds the ignored links from their own tables: the email by its stored id and the
            // icon by organization id.
            this.VerifiedEmail = db.Find<VerifiedEmail>(this.VerifiedEmailId);
            Icon = db.Find<OrganizationIcon>(i => i.OrganizationId == Id);
        }
    }

    /// <summary>
    /// Organization icon.
    /// Only the latest icon version is kept on the database. Old icons are automatically removed.
    /// </summary>
    public class OrganizationIcon : FileManager.FileEntry
    {
        public int OrganizationId { get; set; }

        /// <summary>
        /// Gets or sets the media identifier.
        /// Used to know if a new version of the icon is available in GD from the PSS
        /// </summary>
        /// <value>The media identifier.</value>
        public string MediaId { get; set; }
    }
}
