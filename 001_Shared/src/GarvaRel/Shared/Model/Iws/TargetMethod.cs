/*
 * Target selection methods, valued 0 to 6 in declaration order.
 */
namespace GarvaRel.Shared.Model.Iws
{
    public enum TargetMethod
    {
        OrganizationHierarchy,
        Users,
        DistributionLists,
        Query,
        Location,
        DistributionListsHierarchy,
        Attributes
    }
}
