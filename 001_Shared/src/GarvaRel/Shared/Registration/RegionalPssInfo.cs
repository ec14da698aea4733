/*
 * Org code and PSS URL returned by discovery; both Login methods read PSSUrl.
 */
namespace GarvaRel.Shared.Registration
{    
    public class RegionalPssInfo
    {
        public string OrgCode { get; set; }
        public string PSSUrl { get; set; }
    }
}
