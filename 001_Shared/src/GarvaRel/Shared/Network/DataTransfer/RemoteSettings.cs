/*
 * Settings from the mobile configuration: a debug email address, photo and video quality, the IWS
 * base URL, version and id, a tracker interval and location preferences. It also holds the VPS
 * resource and three name-keyed dictionaries for feature switches, flags and other string values,
 * none of which is initialized.
 */
using System.Collections.Generic;

namespace GarvaRel.Shared.Network.DataTransfer
{
    public class RemoteSettings
    {
        public string DebugEmailAddress { get; set; }
        public int DefaultPhotoQuality { get; set; }
        public int DefaultVideoQuality { get; set; }
        public string IwsBaseUrl { get; set; }
        public string IwsVersion { get; set; }
        public string IwsId { get; set; }
        public int TrackerDefaultSecInterval { get; set; }
        public bool UserLocationPreference { get; set; }
        public bool ShowDeviceLocationDialog { get; set; }
        public RemoteVpsResource VpsResource { get; set; }
        public Dictionary<string, bool> MobileFeatureEnabled { get; set; }
        public Dictionary<string, bool> MobileFlags { get; set; }
        public Dictionary<string, string> OtherSettings { get; set; }
    }
}
