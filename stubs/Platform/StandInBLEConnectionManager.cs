// Stands in for the app projects' IBLEConnectionManager: the OS's Bluetooth LE link to the paired alert button.
// The button reports each press; three presses within the time window are recognized by the project's KeyDetector.
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;

namespace GarvaRel.Stubs.Platform
{
    public class StandInBLEConnectionManager : IBLEConnectionManager
    {
        private const int NumberOfClicks = 3;

        private readonly object sync = new object();
        private readonly KeyDetector keyDetector;
        private IBLEDevice connectedDevice;
        private Action onThreeClicksDetected;

        // Seconds within which the presses of one triple click must fall (read when the manager is created).
        public static int ClickTimeWindowSeconds { get; set; } = 3;

        public event EventHandler OnDeviceAutoDisconnect;

        public event EventHandler OnDeviceAutoConnect;

        public StandInBLEConnectionManager()
        {
            keyDetector = new KeyDetector(ClickTimeWindowSeconds, NumberOfClicks, () => onThreeClicksDetected?.Invoke());
        }

        // The person presses the connected button once.
        public void PressButton()
        {
            lock (sync)
            {
                if (connectedDevice == null)
                {
                    return;
                }
            }
            keyDetector.PumpKeyEvent();
        }

        // The connected button went out of range (or its battery died): the OS drops the link.
        public void LoseConnection()
        {
            lock (sync)
            {
                if (connectedDevice == null)
                {
                    return;
                }
                connectedDevice.Isconnected = false;
                connectedDevice = null;
            }
            OnDeviceAutoDisconnect?.Invoke(this, EventArgs.Empty);
        }

        public Task<ConnectionStatus> ConnectBLEDeviceManualAsync(IBLEDevice bleDevice)
        {
            if (InRange(bleDevice) == null)
            {
                return Task.FromResult(ConnectionStatus.Failed);
            }
            Connect(bleDevice);
            return Task.FromResult(ConnectionStatus.Success);
        }

        public Task<DisConnectionStatus> DisconnectBLEDEviceManualAsync(IBLEDevice bleDevice)
        {
            lock (sync)
            {
                if (connectedDevice == null || connectedDevice.DeviceAddress != bleDevice.DeviceAddress)
                {
                    return Task.FromResult(DisConnectionStatus.Failed);
                }
                connectedDevice.Isconnected = false;
                connectedDevice = null;
            }
            return Task.FromResult(DisConnectionStatus.Success);
        }

        public void EnableTestMode(IBLEDevice bleDevice, Action onTestSucceeded, Action onTestFailed)
        {
            keyDetector.EnableTestMode(onTestSucceeded, onTestFailed);
        }

        public void DisableTestMode(IBLEDevice bleDevice)
        {
            keyDetector.DisableTestMode();
        }

        public void ConnectBLEDeviceFromAppRelaunchAuto(IBLEDevice bleDevice)
        {
            if (InRange(bleDevice) == null)
            {
                return;
            }
            Connect(bleDevice);
            OnDeviceAutoConnect?.Invoke(this, EventArgs.Empty);
        }

        public void SetThreeClickDetectionAction(Action onThreeClicksDetected)
        {
            this.onThreeClicksDetected = onThreeClicksDetected;
        }

        public Task<int> GetBatteryStrengthAsync(IBLEDevice bleDevice)
        {
            return Task.FromResult(InRange(bleDevice)?.DeviceBattery ?? 0);
        }

        // The button's RSSI in dBm, as the OS reads it.
        public Task<string> GetSignalStrengthAsync(IBLEDevice bleDevice)
        {
            return Task.FromResult(InRange(bleDevice)?.DeviceRSSI);
        }

        public void StopPairingBLEDevice()
        {
            DiContainer.Default.Resolve<IBLEScanner>().StopBLEDeviceScan();
        }

        public void StopBLEService()
        {
            lock (sync)
            {
                if (connectedDevice != null)
                {
                    connectedDevice.Isconnected = false;
                    connectedDevice = null;
                }
            }
        }

        private void Connect(IBLEDevice bleDevice)
        {
            lock (sync)
            {
                connectedDevice = bleDevice;
                bleDevice.Isconnected = true;
            }
        }

        private static IBLEDevice InRange(IBLEDevice bleDevice)
        {
            lock (StandInBLEScanner.DevicesInRange)
            {
                return StandInBLEScanner.DevicesInRange.FirstOrDefault(d => d.DeviceAddress == bleDevice.DeviceAddress);
            }
        }
    }
}
