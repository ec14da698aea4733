/*
 * Maps alert and event data to icon resource names and localised labels for display. A signal
 * strength string picks a signal-bar icon, an event type picks a home-screen icon, and
 * AlertCategory and AlertPriority values pick icons and text from the strings resources.
 * GetListOfSeverity and GetListOfType build name-to-label dictionaries from fixed name lists.
 * GetSeverityIcon and GetTypeIcon turn those dictionary keys back into enum values and icons, so
 * every key must round-trip through Enum.Parse. IsAlertSeverityTypeSupported compares the
 * connected organisation's IWS version with a fixed minimum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using Res;

namespace GarvaRel.Shared.Utils
{
    public static class EventUtils
    {
        private static readonly Version MinIwsVersionWithSeverityTypeSupport = new Version(7, 5, 0, 0);

        /// <summary>
        /// Buckets an RSSI reading into one of the signal icon names, checking thresholds from
        /// strongest down so that the first bound the value meets wins.
        /// </summary>
        public static string GetAlertButtonSignalStrengthImage(string rssiValue)
        {
            string imageName = "ic_ble_lost_default_icon";
            int signalStrengthRange;
            // A null or non-numeric string leaves signalStrengthRange at 0, which passes the first
            // check and yields the full icon.
            int.TryParse(rssiValue, out signalStrengthRange);
            // Examples: -60 gives full, -70 high, -75 low, -85 weak. Values from -100 to -88 match
            // no branch and keep the lost icon set above, and values below -100 get that same
            // icon.
            if (signalStrengthRange >= -63)
            {
                imageName = "ic_ble_full_default_icon";
            }
            else if (signalStrengthRange >= -72)
            {
                imageName = "ic_ble_high_default_icon";
            }
            else if (signalStrengthRange >= -80)
            {
                imageName = "ic_ble_low_default_icon";
            }
            else if (signalStrengthRange >= -87)
            {
                imageName = "ic_ble_weak_default_icon";
            }
            else if (signalStrengthRange < -100)
            {
                imageName = "ic_ble_lost_default_icon";
            }

            return imageName;
        }

        /// <summary>
        /// Built anew on each access; each entry must be an exact, case-matching AlertPriority
        /// member name because GetListOfSeverity passes it to Enum.Parse.
        /// </summary>
        private static string[] SeverityFullList => new[]
        { "High", "Moderate", "Low", "Informational", "Unknown" };

        /// <summary>
        /// Each entry must spell an AlertCategory member exactly; GetListOfType upper-cases these
        /// for its keys and GetTypeIcon restores the casing.
        /// </summary>
        private static string[] TypeFullList => new[]
        { "CBRNE", "Env", "Fire", "Geo", "Health", "Infra", "Met", "Rescue", "Safety", "Security", "Transport", "Other" };

        /// <summary>
        /// Event types without a case keep ic_default_user. isEventFromExternalDevice only matters
        /// for Emergency and isSuccess only for Publish.
        /// </summary>
        public static string GetHomeScreenImageForEvent(GarvaRel.Shared.Model.EventType eventType, bool isSuccess = true, bool isEventFromExternalDevice = false)
        {
            string imageSource = "ic_default_user";

            try
            {
                switch (eventType)
                {
                    case GarvaRel.Shared.Model.EventType.Checkin:
                        imageSource = "ic_home_checkin";
                        break;
                    case GarvaRel.Shared.Model.EventType.Checkout:
                        imageSource = "ic_home_checkout";
                        break;
                    case GarvaRel.Shared.Model.EventType.Emergency:
                        if (isEventFromExternalDevice)
                            imageSource = "ic_home_emergency_button";
                        else
                            imageSource = "ic_home_emergency";

                        break;
                    case GarvaRel.Shared.Model.EventType.Report:
                        imageSource = "ic_home_report";
                        break;
                    case GarvaRel.Shared.Model.EventType.Tracking:
                        imageSource = "ic_home_tracking";
                        break;
                    case GarvaRel.Shared.Model.EventType.Publish:
                        if (isSuccess)
                            imageSource = "ic_home_publishsuccess";
                        else
                            imageSource = "ic_home_publishfailure";
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return imageSource;
        }

        /// <summary>
        /// Accepts any Enum; anything that is not an AlertCategory, including null, makes category
        /// null and falls to the default, giving ic_type_other.
        /// </summary>
        public static string GetCategoryIconResource(Enum type)
        {
            string iconName = "";
            var category = type as AlertCategory?;

            try
            {
                switch (category)
                {
                    case AlertCategory.CBRNE:
                        iconName = "ic_type_cbrne";
                        break;
                    case AlertCategory.Env:
                        iconName = "ic_type_environmental";
                        break;
                    case AlertCategory.Fire:
                        iconName = "ic_type_fire";
                        break;
                    case AlertCategory.Geo:
                        iconName = "ic_type_geophysical";
                        break;
                    case AlertCategory.Health:
                        iconName = "ic_type_health";
                        break;
                    case AlertCategory.Infra:
                        iconName = "ic_type_infrastructure";
                        break;
                    case AlertCategory.Met:
                        iconName = "ic_type_weather";
                        break;
                    case AlertCategory.Other:
                        iconName = "ic_type_other";
                        break;
                    case AlertCategory.Rescue:
                        iconName = "ic_type_rescue";
                        break;
                    case AlertCategory.Safety:
                        iconName = "ic_type_safety";
                        break;
                    case AlertCategory.Security:
                        iconName = "ic_type_security";
                        break;
                    case AlertCategory.Transport:
                        iconName = "ic_type_transportation";
                        break;
                    default:
                        iconName = "ic_type_other";
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return iconName;
        }

        public static string GetSeverityIconResource(Enum severity)
        {
            string iconName = "";
            // A null severity or one of another enum type becomes Unknown, so a non-empty icon
            // name is always chosen.
            var alertpriority = (severity as AlertPriority?) ?? AlertPriority.Unknown;

            try
            {
                switch (alertpriority)
                {
                    case AlertPriority.High:
                        iconName = "ic_severity_high";
                        break;
                    case AlertPriority.Informational:
                        iconName = "ic_severity_informational";
                        break;
                    case AlertPriority.Low:
                        iconName = "ic_severity_low";
                        break;
                    case AlertPriority.Moderate:
                        iconName = "ic_severity_medium";
                        break;
                    // Severe shares the high icon with High.
                    case AlertPriority.Severe:
                        iconName = "ic_severity_high";
                        break;
                    case AlertPriority.Unknown:
                        iconName = "ic_severity_unknown";
                        break;
                    default:
                        iconName = "ic_severity_unknown";
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return iconName;
        }

        /// <summary>
        /// Returns a localised label, not an icon. Only High, Informational, Low and Moderate get
        /// their own text; every other value, including null or another enum type, gets
        /// strings.unknown.
        /// </summary>
        public static string GetSeverityTextFromResource(Enum severity)
        {
            string iconName = "";
            var alertpriority = (severity as AlertPriority?) ?? AlertPriority.Unknown;
            try
            {
                switch (alertpriority)
                {
                    case AlertPriority.High:
                        iconName = strings.high;
                        break;
                    case AlertPriority.Informational:
                        iconName = strings.informational;
                        break;
                    case AlertPriority.Low:
                        iconName = strings.low;
                        break;
                    case AlertPriority.Moderate:
                        iconName = strings.moderate;
                        break;
                    case AlertPriority.Unknown:
                        iconName = strings.unknown;
                        break;
                    default:
                        iconName = strings.unknown;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return iconName;
        }

        public static string GetCategoryTextFromResource(Enum category)
        {
            string iconName = "";
            // A value that is not an AlertCategory becomes null and gets strings.other through the
            // default branch.
            var alertcategory = category as AlertCategory?;
            try
            {
                switch (alertcategory)
                {
                    case AlertCategory.CBRNE:
                        iconName = strings.cbrne;
                        break;
                    case AlertCategory.Env:
                        iconName = strings.environmental;
                        break;
                    case AlertCategory.Fire:
                        iconName = strings.fire;
                        break;
                    case AlertCategory.Geo:
                        iconName = strings.geophysical;
                        break;
                    case AlertCategory.Health:
                        iconName = strings.health;
                        break;
                    case AlertCategory.Infra:
                        iconName = strings.infrastructure;
                        break;
                    case AlertCategory.Met:
                        iconName = strings.meteorological;
                        break;
                    case AlertCategory.Other:
                        iconName = strings.other;
                        break;
                    case AlertCategory.Rescue:
                        iconName = strings.rescue;
                        break;
                    case AlertCategory.Safety:
                        iconName = strings.safety;
                        break;
                    case AlertCategory.Security:
                        iconName = strings.security;
                        break;
                    case AlertCategory.Transport:
                        iconName = strings.transportation;
                        break;
                    default:
                        iconName = strings.other;
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return iconName;
        }

        /// <summary>
        /// Decides whether the IWS server supports alert severity and type by comparing its version
        /// with MinIwsVersionWithSeverityTypeSupport. If parsing or comparing throws, the property
        /// logs the error and answers true, so the feature stays enabled when the version is
        /// unreadable.
        /// </summary>
        public static bool IsAlertSeverityTypeSupported
        {
            get
            {
                // Read outside the try, so a failure while reaching the configuration is not
                // caught here and propagates to the caller.
                var iwsVersion = OrganizationConnection.Instance.Configuration.IwsVersion;
                try
                {
                    Logger.Verbose($"IWS version: {iwsVersion}");
                    return new Version(TextUtils.ParseSemVer(iwsVersion)) >= MinIwsVersionWithSeverityTypeSupport;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed to parse IWS version.", ex);
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns a map from each raw severity name, such as "Moderate", to its localised label;
        /// the keys are the form GetSeverityIcon accepts.
        /// </summary>
        public static Dictionary<string, string> GetListOfSeverity()
        {
            Dictionary<string, string> severitiesList = new Dictionary<string, string>();

            foreach (string severityStr in SeverityFullList)
            {
                // Enum.Parse throws if a list entry is not an AlertPriority name; going through
                // GetSeverityTextFromResource keeps these labels identical to those shown
                // elsewhere.
                string sevirity = EventUtils.GetSeverityTextFromResource((AlertPriority)Enum.Parse(typeof(AlertPriority), severityStr));
                // Add throws on a duplicate key, so SeverityFullList entries must stay distinct.
                severitiesList.Add(severityStr, sevirity);

            }

            return severitiesList;
        }

        public static Dictionary<string, string> GetListOfType()
        {
            Dictionary<string, string> typesList = new Dictionary<string, string>();

            foreach (string typeStr in TypeFullList)
            {
                string type = EventUtils.GetCategoryTextFromResource((AlertCategory)Enum.Parse(typeof(AlertCategory), typeStr));
                // Keys are upper-cased, so "Env" is stored as "ENV" while "CBRNE" stays unchanged;
                // GetTypeIcon expects keys in this form.
                typesList.Add(typeStr.ToUpper(), type);
            }

            return typesList;
        }

        /// <summary>
        /// severityStr must be a case-matching AlertPriority name such as a GetListOfSeverity key;
        /// otherwise Enum.Parse throws ArgumentException, which is not caught here.
        /// </summary>
        public static string GetSeverityIcon(string severityStr)
        {
            return EventUtils.GetSeverityIconResource((AlertPriority)Enum.Parse(typeof(AlertPriority), severityStr));
        }

        /// <summary>
        /// Converts an upper-cased key from GetListOfType back to the enum member name before
        /// picking the icon.
        /// </summary>
        public static string GetTypeIcon(string typeStr)
        {
            string filterType = string.Empty;
            // CBRNE is kept as is because title-casing would give "Cbrne", which the
            // case-sensitive Enum.Parse would reject.
            if (typeStr == AlertCategory.CBRNE.ToString())
            {
                filterType = typeStr;
            }
            else
            {
                // Title-cases the rest, e.g. "TRANSPORT" becomes "Transport"; an empty string
                // makes First throw.
                filterType = typeStr.First().ToString() + typeStr.Substring(1).ToLower();
            }

            return EventUtils.GetCategoryIconResource((AlertCategory)Enum.Parse(typeof(AlertCategory), filterType));
        }
    }
}
