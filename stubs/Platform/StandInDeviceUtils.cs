// Stands in for the app projects' IDeviceUtils: app version, client type, the device's key-value storage and background-task grant.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Stubs.Platform
{
    public class StandInDeviceUtils : IDeviceUtils
    {
        private static readonly object storageLock = new object();
        private readonly string storageFile;

        // The "x-garvarel-client" header value the app build sends.
        public static string ClientType { get; set; } = "GarvaRel";

        // Version and build of the installed app; by default the shared library's assembly version.
        public static string Version { get; set; } = typeof(Settings).Assembly.GetName().Version.ToString();

        // True between ExecuteBackgroundTask(false) and ExecuteBackgroundTask(true): the OS lets the app run on in the background.
        public static bool IsBackgroundTaskRunning { get; private set; }

        public StandInDeviceUtils(string workingFolder)
        {
            storageFile = Path.Combine(workingFolder, "device-storage.json");
        }

        public string ApplicationFullVersion => Version;

        public string GarvarelClientType() => ClientType;

        public string LogDeviceInfo()
        {
            var environment = DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>();
            return $"Device: {environment.Manufacturer()}, {environment.PlatformName()} ({System.Environment.OSVersion}), App version: {Version}";
        }

        // The device's persistent key-value store (SharedPreferences / NSUserDefaults), kept as a JSON file in the working folder.
        public void WriteValueInStorage(string key, string value)
        {
            lock (storageLock)
            {
                var values = File.Exists(storageFile)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(storageFile))
                    : new Dictionary<string, string>();
                values[key] = value;
                File.WriteAllText(storageFile, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        public void ExecuteBackgroundTask(bool endBackgroundTask)
        {
            IsBackgroundTaskRunning = !endBackgroundTask;
        }
    }
}
