/*
 * Collects BLE devices reported by an injected scanner into a list with one entry per address, and
 * signals the caller through three callbacks given at construction. RegisterEventHandlers must run
 * before a scan so the scanner's events reach this class, and UnregisterEventHandlers undoes both
 * the scanner-side setup and the subscriptions. The IsScanning flag lets a scan start only when
 * none is running; it is cleared by either stop method or by the scanner's completion event. A
 * reported device is dropped when its address is already listed or when a stored
 * PersonalAlertButton with the same name and address is in the AutoDisconnect state.
 */
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel
{
    public class BLEDeviceListViewModel : ViewModel
    {
        /// <summary>
        /// The field initializer resolves the scanner from the DI container once per instance.
        /// </summary>
        IBLEScanner bleDeviceScanner = DiContainer.Default.Resolve<IBLEScanner>();
        /// <summary>
        /// Cleared at each scan start and appended in report order, so it holds only the current
        /// scan's devices.
        /// </summary>
        public List<IBLEDevice> scannedBLEDeviceList = new List<IBLEDevice>();
        private readonly Action onDeviceScanned;
        private readonly Action onDeviceScanCompleted;
        private readonly Action onDeviceScanFailed;
        private bool IsScanning;

        public BLEDeviceListViewModel(Action onDeviceScanned, Action onDeviceScanCompleted, Action onDeviceScanFailed)
        {
            this.onDeviceScanned = onDeviceScanned;
            this.onDeviceScanCompleted = onDeviceScanCompleted;
            this.onDeviceScanFailed = onDeviceScanFailed;
        }

        public void RegisterEventHandlers()
        {
            bleDeviceScanner.RegisterEventHandlers();
            bleDeviceScanner.OnDeviceScanned += BLEDeviceScannedEventHandler;
            bleDeviceScanner.OnDeviceScanCompleted += DeviceScanCompletedEventHandler;
        }

        public void UnregisterEventHandlers()
        {
            bleDeviceScanner.UnregisterEventHandlers();
            bleDeviceScanner.OnDeviceScanned -= BLEDeviceScannedEventHandler;
            bleDeviceScanner.OnDeviceScanCompleted -= DeviceScanCompletedEventHandler;
        }

        public void StartBLEDeviceScan()
        {
            if(IsScanning == false)
            {
                IsScanning = true;
                // The list is cleared only when a new scan actually starts; a call made while
                // scanning leaves it intact.
                scannedBLEDeviceList.Clear();
                bleDeviceScanner.StartBLEDeviceScan();
            }
        }

        public void StopBLEDeviceScan()
        {
            if(IsScanning == true)
            {
                bleDeviceScanner.StopBLEDeviceScan();
                IsScanning = false;
            }
        }

        /// <summary>
        /// Same as StopBLEDeviceScan except for which scanner method is called; both clear the
        /// flag.
        /// </summary>
        public void StopBLEDeviceScanManual()
        {
            if (IsScanning == true)
            {
                bleDeviceScanner.StopBLEDeviceScanManual();
                IsScanning = false;
            }
        }

        /// <summary>
        /// async void because it is an event handler: the scanner cannot await it, and the list
        /// check and add run after the database lookup completes.
        /// </summary>
        async void BLEDeviceScannedEventHandler(object Sender, BLEDeviceEventArgs args)
        {
            if (args != null)
            {
                var newBLEDevice = args.resultModel;
                // Devices whose stored alert button is in AutoDisconnect state are skipped without
                // being listed or reported.
                if (await IsDeviceInAutoDisconnectedStatus(newBLEDevice))
                {
                    return;
                }
                // Deduplicates by DeviceAddress: the first report is kept, and onDeviceScanned
                // fires only when a new address is added.
                if (scannedBLEDeviceList.Any(n => n.DeviceAddress == newBLEDevice.DeviceAddress) == false)
                {
                    Logger.Info("BLEDeviceListViewModel : Scanned Device: " + newBLEDevice.DeviceAddress);
                    scannedBLEDeviceList.Add(newBLEDevice);
                    onDeviceScanned?.Invoke();
                }
            }
        }

        void DeviceScanCompletedEventHandler(object Sender, EventArgs args)
        {
            // Clearing the flag here lets StartBLEDeviceScan begin a new scan after the scanner
            // finishes on its own.
            IsScanning = false;
            onDeviceScanCompleted?.Invoke();
        }

        void DeviceScanFailedEventHandler(object Sender, EventArgs args)
        {
            onDeviceScanFailed?.Invoke();
        }

        /// <summary>
        /// Matches on both DeviceName and DeviceIdentifier; returns true only when a record exists
        /// and its ConnectionStatus string equals the AutoDisconnect enum name, so a missing record
        /// means false.
        /// </summary>
        async Task<bool> IsDeviceInAutoDisconnectedStatus(IBLEDevice BLEDevice)
        {
            var pabtn = await DiContainer.Default.Resolve<IDao>().Find<PersonalAlertButton>(o => o.DeviceName == BLEDevice.DeviceName && o.DeviceIdentifier == BLEDevice.DeviceAddress);
            if (pabtn == null)
            {
                return false;
            }
            if (pabtn.ConnectionStatus == GarvaRel.Shared.Model.ConnectionState.AutoDisconnect.ToString())
            {
                return true;
            }
            return false;
        }

    }
}
