using System;
using System.IO;
using GarvaRel.Stubs.Platform;

namespace GarvaRel.Tests
{
    // Registers the implementations once per test run, in a fresh working folder, as the example does.
    public static class App
    {
        private static readonly object startLock = new object();
        private static bool started;

        public static string WorkingFolder { get; } = Path.Combine(Path.GetTempPath(), "garvarel-tests-" + Guid.NewGuid().ToString("N"));

        public static void Start()
        {
            lock (startLock)
            {
                if (!started)
                {
                    PlatformRegistration.Register(WorkingFolder);
                    started = true;
                }
            }
        }
    }
}
