/*
 * Tells list-entry rows from header rows in distribution lists.
 */
namespace GarvaRel.Shared.ViewModel
{
    public enum DistributionListRowType
    {
        ListEntry,
        Header
    }
}
