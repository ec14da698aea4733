/*
 * Platform hook that creates and removes the app's shortcuts.
 */
namespace GarvaRel.Shared.Interface
{
    public interface IAppShortcut
    {
        void CreateAppShortcuts();
        void RemoveAppShortcuts();
    }
}
