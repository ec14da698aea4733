// The stand-in's state for the PSS's app version check: which app versions expire, and when.
using System;
using System.Collections.Generic;

namespace GarvaRel.Stubs.Server
{
    // data.json "AppVersions": the version as the app sends it ("GarvaRel/<version>" in the User-Agent) and the
    // day it expires, counted from the day the server starts (negative: already expired).
    public class AppVersionExpiry
    {
        public string Version { get; set; }
        public int ExpiresInDays { get; set; }
    }

    public partial class Store
    {
        private readonly Dictionary<string, DateTime> versionExpiries = new Dictionary<string, DateTime>();

        // The day (UTC) the app version expires; null: the version does not expire.
        public DateTime? FindVersionExpiry(string version)
        {
            lock (gate) return version != null && versionExpiries.TryGetValue(version, out var day) ? day : (DateTime?)null;
        }

        // The administrator sets the day (UTC) the app version expires; null: it no longer expires.
        public void SetVersionExpiry(string version, DateTime? day)
        {
            lock (gate)
            {
                if (day == null)
                {
                    versionExpiries.Remove(version);
                }
                else
                {
                    versionExpiries[version] = day.Value;
                }
            }
        }

        private void SetVersionExpiries(IEnumerable<AppVersionExpiry> versions)
        {
            foreach (var version in versions ?? new AppVersionExpiry[0])
            {
                SetVersionExpiry(version.Version, DateTime.UtcNow.Date.AddDays(version.ExpiresInDays));
            }
        }
    }
}
