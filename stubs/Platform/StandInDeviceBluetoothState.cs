// Stands in for the app projects' IDeviceBluetoothState: the phone's Bluetooth radio and its on/off switch.
using System;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInDeviceBluetoothState : IDeviceBluetoothState
    {
        // Android's BluetoothAdapter states, as the shared code expects them in the event.
        private const string StateOff = "10";
        private const string StateOn = "12";

        private volatile bool handlersRegistered;

        public static bool SupportsBluetooth { get; set; } = true;

        public static bool SupportsBLE { get; set; } = true;

        public static bool Enabled { get; private set; } = true;

        public event EventHandler<BluetoothStateEventArgs> OnDeviceBluetoothStateChanged;

        // The person switches Bluetooth on or off in the phone's settings.
        public void Switch(bool on)
        {
            if (Enabled == on)
            {
                return;
            }
            Enabled = on;
            if (handlersRegistered)
            {
                OnDeviceBluetoothStateChanged?.Invoke(this, new BluetoothStateEventArgs { DeviceBluetoothState = on ? StateOn : StateOff });
            }
        }

        public bool DeviceSupportsBLE() => SupportsBLE;

        public bool DeviceSupportsBluetooth() => SupportsBluetooth;

        public bool IsBluetoothEnabledInDevice() => SupportsBluetooth && Enabled;

        public void RegisterEventHandlers() => handlersRegistered = true;

        public void UnregisterEventHandlers() => handlersRegistered = false;
    }
}
