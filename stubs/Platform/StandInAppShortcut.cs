// Stands in for the app projects' IAppShortcut: the app's home-screen shortcuts (quick actions).
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInAppShortcut : IAppShortcut
    {
        public static bool ShortcutsCreated { get; private set; }

        public void CreateAppShortcuts() => ShortcutsCreated = true;

        public void RemoveAppShortcuts() => ShortcutsCreated = false;
    }
}
