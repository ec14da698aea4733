// The IWS side of self-service: each IWS login's profile and subscriptions to other organizations' alerts; and the
// end of a user's organization-configuration token, which the IWS API then refuses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Stubs.Server
{
    // A user's subscription to another organization's alerts; End null: no end.
    public class UserSubscription
    {
        public string OrgCode { get; set; }
        public string OrganizationName { get; set; }
        public DateTime Start { get; set; }
        public DateTime? End { get; set; }
    }

    public partial class Store
    {
        // By the IWS login: organization code and user name.
        private readonly Dictionary<string, Dictionary<string, string>> profiles = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, List<UserSubscription>> subscriptions = new Dictionary<string, List<UserSubscription>>();

        // Ends the user's IWS access token now, as its lifetime running out would: the IWS API refuses it and the next
        // configuration request hands out a new one.
        public void ExpireIwsAccessToken(string userId)
        {
            lock (gate)
            {
                foreach (var user in users.Where(u => u.UserId == userId))
                {
                    user.IwsAccessTokenExpires = DateTimeOffset.UtcNow;
                }
            }
        }

        // The user's profile values by attribute common name and "Device:" + device common name. A new profile holds
        // the registered address in the organization's first e-mail device.
        public Dictionary<string, string> Profile(IwsCaller caller, SelfServiceData selfService)
        {
            lock (gate)
            {
                return new Dictionary<string, string>(ProfileOf(caller, selfService));
            }
        }

        public Dictionary<string, string> UpdateProfile(IwsCaller caller, SelfServiceData selfService, Dictionary<string, string> values)
        {
            lock (gate)
            {
                var profile = ProfileOf(caller, selfService);
                foreach (var pair in values)
                {
                    profile[pair.Key] = pair.Value;
                }
                return new Dictionary<string, string>(profile);
            }
        }

        private Dictionary<string, string> ProfileOf(IwsCaller caller, SelfServiceData selfService)
        {
            if (!profiles.TryGetValue(LoginOf(caller), out var profile))
            {
                profile = selfService.Attributes.ToDictionary(a => a.CommonName, a => a.DefaultValue ?? "");
                var email = selfService.Devices.FirstOrDefault(d => d.DeviceGroup?.CommonName == "EMAIL");
                if (email != null)
                {
                    profile["Device:" + email.CommonName] = caller.User?.Email ?? caller.Account?.Email ?? "";
                }
                profiles[LoginOf(caller)] = profile;
            }
            return profile;
        }

        public List<UserSubscription> Subscriptions(IwsCaller caller)
        {
            lock (gate)
            {
                return subscriptions.TryGetValue(LoginOf(caller), out var list) ? list.ToList() : new List<UserSubscription>();
            }
        }

        // Adds the subscription, or replaces the user's subscription to the same organization.
        public void SaveSubscription(IwsCaller caller, UserSubscription subscription)
        {
            lock (gate)
            {
                if (!subscriptions.TryGetValue(LoginOf(caller), out var list))
                {
                    subscriptions[LoginOf(caller)] = list = new List<UserSubscription>();
                }
                list.RemoveAll(s => s.OrgCode == subscription.OrgCode);
                list.Add(subscription);
            }
        }

        // The removed subscription, or null when the user has none to the organization.
        public UserSubscription RemoveSubscription(IwsCaller caller, string orgCode)
        {
            lock (gate)
            {
                if (!subscriptions.TryGetValue(LoginOf(caller), out var list))
                {
                    return null;
                }
                var subscription = list.FirstOrDefault(s => string.Equals(s.OrgCode, orgCode, StringComparison.OrdinalIgnoreCase));
                list.Remove(subscription);
                return subscription;
            }
        }

        private static string LoginOf(IwsCaller caller)
        {
            return caller.OrgCode + "|" + caller.Username.ToLowerInvariant();
        }
    }
}
