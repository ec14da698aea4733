/*
 * Location update modes: TrackMe, SilentPing or None.
 */
namespace GarvaRel.Shared.Utils
{
    public enum LocationUpdateType
    {
        TrackMe,
        SilentPing,
        None
    }
}
