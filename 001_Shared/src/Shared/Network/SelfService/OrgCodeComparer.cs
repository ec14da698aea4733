/*
 * Treats subscriptions as equal when their OrgCode strings match, hashing OrgCode so hash-based
 * collections agree with that equality.
 */
using Shared.Model.SelfService;
using System.Collections.Generic;

namespace Shared.Network.SelfService
{
    class OrgCodeComparer : IEqualityComparer<OrgSubscription>
    {
        public bool Equals(OrgSubscription x, OrgSubscription y)
        {
            return x.OrgCode == y.OrgCode;
        }

        public int GetHashCode(OrgSubscription obj)
        {
            return obj.OrgCode.GetHashCode();
        }
    }
}
