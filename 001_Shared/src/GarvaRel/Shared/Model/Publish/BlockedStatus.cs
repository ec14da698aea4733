/*
 * A yes-or-no blocked flag, with YES as 0 and NO as 1.
 */
namespace GarvaRel.Shared.Model.Publish
{
    public enum BlockedStatus
    {
        YES,
        NO
    }
}
