// The stand-in's side of the IWS console where an administrator edits an organization's settings.
using System;
using System.Linq;

namespace GarvaRel.Stubs.Server
{
    public partial class Store
    {
        // The administrator changes an organization's settings (name, features, flags, categories) in the console:
        // phones get them on their next configuration request, categories on their next categories request.
        public void ChangeOrganization(string orgCode, Action<Organization> change)
        {
            var org = FindOrganizationByCode(orgCode) ?? throw new ArgumentException("No organization " + orgCode);
            lock (gate)
            {
                change(org);
                var seen = users.Where(u => u.OrgCode == org.Code).Select(u => u.TokenCheckpoint).DefaultIfEmpty(0).Max();
                org.Checkpoint = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Math.Max(org.Checkpoint, seen) + 1);
            }
        }
    }
}
