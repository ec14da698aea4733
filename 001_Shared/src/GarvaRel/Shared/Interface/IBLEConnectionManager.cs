using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Interface
{
    /// <summary>
    /// Connect results use 0 for success and 1 for failure.
    /// </summary>
    public enum ConnectionStatus
    {
        Success = 0,
        Failed = 1,
    }

    /// <summary>
    /// Disconnect uses its own type with the same 0 and 1 values as connect.
    /// </summary>
    public enum DisConnectionStatus
    {
        Success = 0,
        Failed = 1,
    }

    /// <summary>
    /// Data kept for one HB device; it is filled in and changed through its setters.
    /// </summary>
    public interface IBLEDevice
    {
        string DeviceName
        {
            get;
            set;
        }

        string DeviceAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a string, matching the string result of GetSignalStrengthAsync.
        /// </summary>
        string DeviceRSSI
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as an int, matching the int result of GetBatteryStrengthAsync.
        /// </summary>
        int DeviceBattery
        {
            get;
            set;
        }

        string DeviceSNo
        {
            get;
            set;
        }

        bool Isconnected
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Platform BLE link to HB devices. Manual connect and disconnect return a status, while
    /// automatic changes arrive only through the two events.
    /// </summary>
    public interface IBLEConnectionManager
    {
        /// <summary>
        /// Invokes connect to BLE HB device manually from the list view of HB device
        /// </summary>
        Task<ConnectionStatus> ConnectBLEDeviceManualAsync(IBLEDevice bleDevice);

        /// <summary>
        /// Invokes disconnect to BLE HB device manually from the settings view of HB device
        /// </summary>
        Task<DisConnectionStatus> DisconnectBLEDEviceManualAsync(IBLEDevice bleDevice);

        /// <summary>
        /// Use this method to enable the HB device test mode to test the Emergency/Check in functionality.
        /// </summary>
        /// <param name="bleDevice"></param>
        void EnableTestMode(IBLEDevice bleDevice, Action onTestSucceeded, Action onTestFailed);

        /// <summary>
        /// Use this method to disable the HB device test mode to exist from the test mode.
        /// </summary>
        /// <param name="bleDevice"></param>
        void DisableTestMode(IBLEDevice bleDevice);

        /// <summary>
        /// Raised when the HB device get disconnect
        /// </summary>
        event EventHandler OnDeviceAutoDisconnect;

        /// <summary>
        /// Raised when HB device get connected
        /// </summary>
        event EventHandler OnDeviceAutoConnect;

        /// <summary>
        /// This method is uesd to connect a BLE device to an app in iOS.
        /// This will be indirectly invoked on the app launch (after pairing the device for the first time in app).
        /// </summary>
        /// <param name="bleDevice"></param>
        void ConnectBLEDeviceFromAppRelaunchAuto(IBLEDevice bleDevice);

        /// <summary>
        /// This call back will be invoked when the app received the 3 click action from the BLE peer
        /// </summary>
        /// <param name="onThreeClicksDetected"></param>
        void SetThreeClickDetectionAction(Action onThreeClicksDetected);

        /// <summary>
        /// This method is used to get the battery life of the HB device in %
        /// </summary>
        /// <returns></returns>
        Task<int> GetBatteryStrengthAsync(IBLEDevice bleDevice);

        /// <summary>
        /// This method is used the signal strength, by sending 3 signals
        ///  0 - no bars.
        ///  25 - some bars.
        ///  50 - half bars.
        ///  75 - almost complete bars.
        ///  100 - complete bars
        /// </summary>
        /// <returns></returns>
        Task<string> GetSignalStrengthAsync(IBLEDevice bleDevice);

        /// <summary>
        /// This method would stop all the current scanning operation for BLE HB device
        /// </summary>
        void StopPairingBLEDevice();

        /// <summary>
        /// This method would stop all the service running for BLE HB device
        /// </summary>
        void StopBLEService();
    }
}
