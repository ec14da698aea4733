using System;

namespace GarvaRel.Shared.Interface
{
    /// <summary>
    /// Event payload for OnDeviceBluetoothStateChanged. The state comes as a string even though the
    /// documented values are the numbers 10 and 12, so handlers compare text. Any other value falls
    /// outside the two documented states.
    /// </summary>
    public class BluetoothStateEventArgs : EventArgs
    {
        /// <summary>
        /// This property would be either 10 (BluetoothState.Off) or 12 (BluetoothState.On)
        /// </summary>
        public string DeviceBluetoothState { get; set; }
    }

    /// <summary>
    /// This interface has to be implement to find the preliminary device bluetooth status
    /// </summary>
    public interface IDeviceBluetoothState
    {
        /// <summary>
        /// Raised when user change the bluetooth setting on their mobile device
        /// </summary>
        event EventHandler<BluetoothStateEventArgs> OnDeviceBluetoothStateChanged;

        /// <summary>
        /// Determin whether device who are running the application supports BLE
        /// </summary>
        bool DeviceSupportsBLE();

        /// <summary>
        ///  Determin whether device who are running the application supports bluetooth
        /// </summary>
        bool DeviceSupportsBluetooth();

        /// <summary>
        /// Determins whether user has enaled bluetooth setting in their mobile device
        /// </summary>
        bool IsBluetoothEnabledInDevice();

        /// <summary>
        /// register the OnStateChanged event for customize the user initiated change ben
        /// </summary>
        void RegisterEventHandlers();

        /// <summary>
        /// unregister the OnStateChanged event for customize the user initiated change ben
        /// </summary>
        void UnregisterEventHandlers();
    }
}
