namespace GarvaRel.Shared.Model
{
    public enum UserEventStatus
    {
        InProgress,
        Completed,
        Failed,
        Cancelled
    };
}
