// Stands in for what the app projects do when a dialog of the shared code sends the user out of the app: open the app store, close the app.
using System;

namespace GarvaRel.Stubs.Platform
{
    public static class PlatformActions
    {
        // The user picked "upgrade" on the version-expiry dialog.
        public static Action OpenStore { get; set; } = () => Screen.Output("[store] app store opened");

        // The app has to close (version expired, device compromised).
        public static Action TerminateApplication { get; set; } = () => Screen.Output("[app] application closed");
    }
}
