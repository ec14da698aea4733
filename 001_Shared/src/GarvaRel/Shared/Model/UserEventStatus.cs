/*
 * Pending and Sending are aliases of InProgress, so all three equal 0 and compare equal.
 */
namespace GarvaRel.Shared.Model
{
    public enum UserEventStatus
    {
        InProgress,
        Completed,
        Failed,
        Cancelled,
        Pending = InProgress,
        Sending = InProgress
    };
}
