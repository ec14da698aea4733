// Stands in for the app projects' IBLEScanner: the OS's Bluetooth LE scan for alert buttons in range.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    // A scan reports each device in range once, then completes after ScanDuration unless stopped first.
    // After a manual stop (the user dismissed pairing) the scan starts again by itself five minutes later.
    public class StandInBLEScanner : IBLEScanner
    {
        private static readonly TimeSpan RescanAfterManualStop = TimeSpan.FromMinutes(5);

        private readonly object sync = new object();
        private CancellationTokenSource scan;
        private volatile bool handlersRegistered;

        // The alert buttons in range of the device.
        public static List<IBLEDevice> DevicesInRange { get; set; } = new List<IBLEDevice>();

        public static TimeSpan ScanDuration { get; set; } = TimeSpan.FromSeconds(10);

        public event EventHandler<BLEDeviceEventArgs> OnDeviceScanned;

        public event EventHandler OnDeviceScanCompleted;

        public void RegisterEventHandlers() => handlersRegistered = true;

        public void UnregisterEventHandlers() => handlersRegistered = false;

        public void StartBLEDeviceScan()
        {
            var token = Restart();
            _ = ScanAsync(token);
        }

        public void StopBLEDeviceScan() => Restart();

        public void StopBLEDeviceScanManual()
        {
            var token = Restart();
            _ = RescanLaterAsync(token);
        }

        private CancellationToken Restart()
        {
            lock (sync)
            {
                scan?.Cancel();
                scan = new CancellationTokenSource();
                return scan.Token;
            }
        }

        private async Task ScanAsync(CancellationToken token)
        {
            try
            {
                await Task.Yield();
                List<IBLEDevice> devices;
                lock (DevicesInRange)
                {
                    devices = new List<IBLEDevice>(DevicesInRange);
                }
                foreach (var device in devices)
                {
                    token.ThrowIfCancellationRequested();
                    if (handlersRegistered)
                    {
                        OnDeviceScanned?.Invoke(this, new BLEDeviceEventArgs { resultModel = device });
                    }
                }
                await Task.Delay(ScanDuration, token);
                if (handlersRegistered)
                {
                    OnDeviceScanCompleted?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task RescanLaterAsync(CancellationToken token)
        {
            try
            {
                await Task.Delay(RescanAfterManualStop, token);
                await ScanAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
