/*
 * SSA event kinds, from Panic at 0 to Emergency at 5.
 */
namespace GarvaRel.Shared.Model.Ssa
{
    public enum SsaEventType
    {
        Panic,
        Report,
        Checkin,
        Sos,
        RunningLate,
        Emergency
    }
}
