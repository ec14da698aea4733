/*
 * App lifecycle states: foreground, background or killed.
 */
namespace GarvaRel.Shared.Utils
{
    public enum AppState
    {
        Foreground,
        Background,
        Kill
    }
}
