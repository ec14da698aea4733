/*
 * Keeps app settings as one JSON object in settings.json inside the environment's working folder.
 * The file is read once, when the lazily created singleton is first used. Every property read goes
 * to the in-memory object, and every write rewrites the whole file. Reads and writes lock that
 * object. Some values are derived from IEnvironment and IDeviceUtils registered in DiContainer
 * rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Interface;

namespace GarvaRel.Shared.Utils
{
    public class Settings
    {
        public const string DefaultPssUrl = "https://mobile.vendor.example";

        private static Settings instance;
        private static readonly object instanceLock = new object();
        private readonly string filePath;
        private readonly JObject values;

        public static Settings Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        // First access needs IEnvironment registered in DiContainer. Creation
                        // happens inside the lock, so only one instance is ever built.
                        instance = new Settings(DiContainer.Default.Resolve<IEnvironment>().WorkingFolderPath());
                    }
                    return instance;
                }
            }
        }

        private Settings(string folder)
        {
            filePath = Path.Combine(folder, "settings.json");
            // A missing file gives an empty object, so every property starts at its default; the
            // file is not created until the first Set.
            values = File.Exists(filePath) ? JObject.Parse(File.ReadAllText(filePath)) : new JObject();
        }

        private T Get<T>(string key, T defaultValue = default(T))
        {
            lock (values)
            {
                var token = values[key];
                // An absent key and a stored JSON null both give defaultValue, so setting a value
                // to null brings its default back on the next read.
                return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
            }
        }

        private void Set<T>(string key, T value)
        {
            lock (values)
            {
                // Null is written as an explicit JSON null rather than removing the key; Get
                // treats both cases alike.
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                // Each setter writes the full file synchronously, so N property sets cost N file
                // writes.
                File.WriteAllText(filePath, values.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// 0 when never set; OrganizationConnection writes 0 on disconnect.
        /// </summary>
        public int ActiveOrganizationId { get => Get<int>(nameof(ActiveOrganizationId)); set => Set(nameof(ActiveOrganizationId), value); }
        public string PssUrl { get => Get<string>(nameof(PssUrl)); set => Set(nameof(PssUrl), value); }
        /// <summary>
        /// A null or empty PssUrl falls back to DefaultPssUrl, so ClearPssUrl brings the default
        /// back.
        /// </summary>
        public string PssUrlOrDefault => string.IsNullOrEmpty(PssUrl) ? DefaultPssUrl : PssUrl;
        public string RemotePssUrl { get => Get<string>(nameof(RemotePssUrl)); set => Set(nameof(RemotePssUrl), value); }
        public string PssPublicKey { get => Get<string>(nameof(PssPublicKey)); set => Set(nameof(PssPublicKey), value); }
        public string UrlAPI { get => Get<string>(nameof(UrlAPI)); set => Set(nameof(UrlAPI), value); }
        public string UrlAPIVersion { get => Get<string>(nameof(UrlAPIVersion)); set => Set(nameof(UrlAPIVersion), value); }
        public string UrlAuthorization { get => Get<string>(nameof(UrlAuthorization)); set => Set(nameof(UrlAuthorization), value); }
        public string UrlToken { get => Get<string>(nameof(UrlToken)); set => Set(nameof(UrlToken), value); }
        public string EmailUnderVerification { get => Get<string>(nameof(EmailUnderVerification)); set => Set(nameof(EmailUnderVerification), value); }
        public string MessageIdFromPush { get => Get<string>(nameof(MessageIdFromPush)); set => Set(nameof(MessageIdFromPush), value); }
        public bool IsFromCollaborationPush { get => Get<bool>(nameof(IsFromCollaborationPush)); set => Set(nameof(IsFromCollaborationPush), value); }
        public bool ShowPushTokenChangedMessage { get => Get<bool>(nameof(ShowPushTokenChangedMessage)); set => Set(nameof(ShowPushTokenChangedMessage), value); }
        public bool ShouldReadAppConfiguration { get => Get<bool>(nameof(ShouldReadAppConfiguration)); set => Set(nameof(ShouldReadAppConfiguration), value); }
        public bool ShouldReadAppConfigurationPSSUrlAndEmail { get => Get<bool>(nameof(ShouldReadAppConfigurationPSSUrlAndEmail)); set => Set(nameof(ShouldReadAppConfigurationPSSUrlAndEmail), value); }
        public bool IsOrgCodeReadFromAppConfig { get => Get<bool>(nameof(IsOrgCodeReadFromAppConfig)); set => Set(nameof(IsOrgCodeReadFromAppConfig), value); }
        public bool UpgradeToNewRegistrationFlow { get => Get<bool>(nameof(UpgradeToNewRegistrationFlow)); set => Set(nameof(UpgradeToNewRegistrationFlow), value); }
        // A fresh install stores auth tokens with the current algorithm only.
        public bool UsedNewAlgoForAuthToken { get => Get(nameof(UsedNewAlgoForAuthToken), true); set => Set(nameof(UsedNewAlgoForAuthToken), value); }
        public string CrashReport { get => Get<string>(nameof(CrashReport)); set => Set(nameof(CrashReport), value); }
        public string EmergencyNumber { get => Get<string>(nameof(EmergencyNumber)); set => Set(nameof(EmergencyNumber), value); }
        /// <summary>
        /// An absent key gives DateTime.MinValue.
        /// </summary>
        public DateTime VersionExpiryRemindMeDate { get => Get<DateTime>(nameof(VersionExpiryRemindMeDate)); set => Set(nameof(VersionExpiryRemindMeDate), value); }
        /// <summary>
        /// These two default to true, so the pop-ups are allowed until false is stored.
        /// </summary>
        public bool canShowDevicePopUp { get => Get(nameof(canShowDevicePopUp), true); set => Set(nameof(canShowDevicePopUp), value); }
        public bool canShowDevicePopUpEmergency { get => Get(nameof(canShowDevicePopUpEmergency), true); set => Set(nameof(canShowDevicePopUpEmergency), value); }
        public string MPNAddress { get => Get<string>(nameof(MPNAddress)); set => Set(nameof(MPNAddress), value); }

        public string Udid
        {
            get
            {
                // Created on first read as a new GUID of 32 hex digits without hyphens and stored,
                // so later reads return the same value; OverrideUdid replaces it.
                var udid = Get<string>(nameof(Udid));
                if (string.IsNullOrEmpty(udid))
                {
                    udid = Guid.NewGuid().ToString("N");
                    Set(nameof(Udid), udid);
                }
                return udid;
            }
        }

        /// <summary>
        /// Resolved on each read and never stored in the file.
        /// </summary>
        public string ApplicationCode => DiContainer.Default.Resolve<IEnvironment>().PlatformCode();

        public string DeviceInfo
        {
            get
            {
                var environment = DiContainer.Default.Resolve<IEnvironment>();
                // Three parts joined with semicolons, in the order platform name, manufacturer,
                // VersionAndBuild.
                return environment.PlatformName() + ";" + environment.Manufacturer() + ";" + VersionAndBuild;
            }
        }

        public string VersionAndBuild => DiContainer.Default.Resolve<IDeviceUtils>().ApplicationFullVersion;

        /// <summary>
        /// A single entry: GarvaRel followed by a slash and VersionAndBuild.
        /// </summary>
        public IEnumerable<string> UserAgent => new[] { "GarvaRel/" + VersionAndBuild };

        /// <summary>
        /// Lives under the documents path, not the working folder that holds settings.json.
        /// </summary>
        public string AdminLogPath => Path.Combine(DiContainer.Default.Resolve<IEnvironment>().WorkingDocumentsPath(), "AdminLog.txt");

        public void OverrideUdid(string udid)
        {
            Set(nameof(Udid), udid);
        }

        public void ClearPssUrl()
        {
            PssUrl = null;
        }

        public void ClearVerifyingEmail()
        {
            EmailUnderVerification = null;
        }

        public void ClearCrashReport()
        {
            CrashReport = null;
        }

        public string GetMPNAddress()
        {
            return MPNAddress;
        }

        public bool ShouldShowFirstRunMessage()
        {
            // The key is absent until set, which reads as false, so the first-run message shows;
            // SetFirstRunMessageDisplayed(true) turns it off.
            return !Get<bool>("FirstRunMessageDisplayed");
        }

        public void SetFirstRunMessageDisplayed(bool displayed)
        {
            Set("FirstRunMessageDisplayed", displayed);
        }
    }
}
