using System;

namespace GarvaRel.Shared.Interface
{
    /// <summary>
    /// Payload of OnDeviceScanned, carrying the device found by the scan.
    /// </summary>
    public class BLEDeviceEventArgs : EventArgs
    {
        public IBLEDevice resultModel { get; set; }
    }

    /// <summary>
    /// Scans for HB devices and reports each one through OnDeviceScanned. The manual stop differs
    /// from the plain stop by the later automatic rescan.
    /// </summary>
    public interface IBLEScanner
    {
        /// <summary>
        /// Starts the scanning the HB devices
        /// </summary>
        void StartBLEDeviceScan();

        /// <summary>
        /// Stops the HB devices scanning
        /// </summary>
        void StopBLEDeviceScan();

        /// <summary>
        /// This method will be invoked if the user manually dismiss the Pairing
        /// Then again App should do the automating scanning after 5 minutes.
        /// </summary>
        void StopBLEDeviceScanManual();

        /// <summary>
        /// Register the event handler to start the HB detection
        /// </summary>
        void RegisterEventHandlers();

        /// <summary>
        /// unregister the event handlers for start HB detection
        /// </summary>
        void UnregisterEventHandlers();

        /// <summary>
        /// Raised when BLE HB device is scanned
        /// </summary>
        event EventHandler<BLEDeviceEventArgs> OnDeviceScanned;

        /// <summary>
        /// Raised when BLE indefinate scanning is completed
        /// </summary>
        event EventHandler OnDeviceScanCompleted;
    }
}
