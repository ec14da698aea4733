// Stands in for the app projects' IApplicationConfig: the managed app configuration an MDM pushes to the device (read through the project's ApplicationConfig.Instance).
using System.Collections.Generic;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInApplicationConfig : IApplicationConfig
    {
        // Keys the app reads: firsttime_email, firsttime_pssurl, firsttime_orgcode. Empty: no managed configuration.
        public static Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        public string GetAppConfigValue(string key) => Values.TryGetValue(key, out var value) ? value : null;
    }
}
