/*
 * Turns feature switches on or off for one build from the current OrganizationConnection's
 * configuration. Without a connection, every check returns false except the personal alert button
 * menu, which defaults to true. The API-support checks parse the configured IWS version with
 * TextUtils.ParseSemVer into a System.Version and compare it with fixed minimums. Any exception
 * while parsing is logged and treated as unsupported.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using System;

namespace GarvaRel.Shared.Implementation
{
    public class BBAlertPlatformFeatures : IPlatformFeatures
    {
        private readonly System.Version MinReportingApiSupportVersion = new System.Version(7, 10, 0, 0);

        // Needed because of the PKCE OAuth client id
        private readonly System.Version MinPublishingApiSupportVersion = new System.Version(7, 13, 0, 0);

        public bool IsMapFeatureEnabled()
        {
            return false;
        }

        public string IWSAPIClientID()
        {
            return "<BBALERT_CLIENT_ID>";
        }

        public string IWSAPIRedirectURI()
        {
            return "bbalertredirect://";
        }

        /// <summary>
        /// Enabled when no connection exists; otherwise follows the configuration flag.
        /// </summary>
        public bool EnablePersonalAlertButtonMenu()
        {
            return OrganizationConnection.Instance is null || OrganizationConnection.Instance.Configuration.IsPersonalAlertButtonEnabledForVPS;
        }

        /// <summary>
        /// Needs both a connection and a non-blank Auid on the event before the version is checked.
        /// </summary>
        public bool IsReportingApiSupported(PublishEvent publishEvent)
        {
            if (OrganizationConnection.Instance is null) { return false; }

            if (string.IsNullOrWhiteSpace(publishEvent.Auid)) { return false; }


            var iwsVersion = OrganizationConnection.Instance.Configuration.IwsVersion;
            try
            {
                Logger.Verbose("IWS version: " + iwsVersion);
                // Errors from either ParseSemVer or the Version constructor, such as a null or
                // non-numeric string, land in the catch and give false.
                return new System.Version(TextUtils.ParseSemVer(iwsVersion)) >= MinReportingApiSupportVersion;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse IWS version.", ex);
                return false;
            }
        }

        public bool IsJailbreakEnabledForVPS()
        {
            return OrganizationConnection.Instance is null ? false : OrganizationConnection.Instance.Configuration.IsJailbreakEnabledForVPS;
        }

        public bool IsCollaborationSupported()
        {
            if (OrganizationConnection.Instance is null) { return false; }


            var iwsVersion = OrganizationConnection.Instance.Configuration.IwsVersion;
            try
            {
                Logger.Verbose("IWS version: " + iwsVersion);
                return new System.Version(TextUtils.ParseSemVer(iwsVersion)) >= MinReportingApiSupportVersion;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse IWS version.", ex);
                return false;
            }
        }

        public bool IsPublishingAPISupported()
        {
            if (OrganizationConnection.Instance is null) { return false; }


            var iwsVersion = OrganizationConnection.Instance.Configuration.IwsVersion;
            try
            {
                Logger.Verbose("IWS version: " + iwsVersion);
                return new System.Version(TextUtils.ParseSemVer(iwsVersion)) >= MinPublishingApiSupportVersion;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to parse IWS version.", ex);
                return false;
            }
        }

        public bool IsUserAuthenticationEnabled()
        {
            // Needs the certificate flag and an operator user together; without a connection it
            // returns false.
            return OrganizationConnection.Instance is null ? false : OrganizationConnection.Instance.Configuration.IsUserAuthenticationCertificateEnable && OrganizationConnection.Instance.User.IsOperator;
        }

        public bool IsMyProfileEnabled()
        {
            return OrganizationConnection.Instance is null ? false : OrganizationConnection.Instance.Configuration.IsMyProfilePageEnabled;
        }

    }
}
