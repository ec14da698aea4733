/*
 * Schedule actions; None is 0 and therefore the default value.
 */
namespace GarvaRel.Shared.Model
{
    public enum ScheduleState
    {
        None,
        Start,
        Delete,
        Update
    }
}
