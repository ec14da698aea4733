/*
 * Device helpers: client type and device info strings, the app version, a key-value storage write,
 * and background-task control.
 */
using System;

namespace GarvaRel.Shared.Utils
{
    public interface IDeviceUtils
    {
        String GarvarelClientType();
        String LogDeviceInfo();
        String ApplicationFullVersion { get; }
        void WriteValueInStorage(string key, string value);
        void ExecuteBackgroundTask(bool endBackgroundTask);
    }
}
