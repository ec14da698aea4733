/*
 * Target states Blocked, Targeted and None, valued 0 to 2.
 */
namespace GarvaRel.Shared.Model.Iws
{
    public enum TargetState
    {
        Blocked,
        Targeted,
        None
    }
}
