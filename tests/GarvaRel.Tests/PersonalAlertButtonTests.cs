/*
 * Pairs a personal alert button through the BLE device list and the PairedDeviceViewModel
 * singleton. It checks that three presses within the click window send one Panic event carrying
 * the phone's position, and that the stored row's connection status follows pairing, loss of range
 * and disconnection. ScanAsync runs the device list screen until the first device or three seconds
 * and returns what it collected. StoredAsync reads the DAO row keyed by device address, and
 * WaitUntilAsync polls an async condition. Each fact connects a new user first and uses its own
 * button addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Stubs.Platform;
using Plugin.Geolocator.Abstractions;
using Xunit;

namespace GarvaRel.Tests
{
    public class PersonalAlertButtonTests
    {
        /// <summary>
        /// The registered manager is cast to the class whose PressButton and LoseConnection the
        /// facts drive; the cast throws if another implementation is registered.
        /// </summary>
        private static StandInBLEConnectionManager Bluetooth => (StandInBLEConnectionManager)DiContainer.Default.Resolve<IBLEConnectionManager>();

        /// <summary>
        /// RSSI is a string and battery a number; the stored row is checked against these same
        /// values.
        /// </summary>
        private static StandInBLEDevice Button(string address) =>
            new StandInBLEDevice { DeviceName = "Alert button", DeviceAddress = address, DeviceRSSI = "-61", DeviceBattery = 87 };

        // The BLE device list screen: scans until the first device shows up.
        private static async Task<List<IBLEDevice>> ScanAsync()
        {
            // Either list callback settles the task, and TrySetResult makes any later call
            // harmless.
            var shown = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var list = Screen.Attach(new BLEDeviceListViewModel(() => shown.TrySetResult(true), () => shown.TrySetResult(false), () => { }));
            list.RegisterEventHandlers();
            list.StartBLEDeviceScan();
            // An empty scan is not an error: after three seconds the list collected so far,
            // possibly empty, is returned.
            await Task.WhenAny(shown.Task, Task.Delay(TimeSpan.FromSeconds(3)));
            // Scanning stops and the handlers are detached before the list is copied.
            list.StopBLEDeviceScan();
            list.UnregisterEventHandlers();
            return list.scannedBLEDeviceList.ToList();
        }

        /// <summary>
        /// Finds the row by device address; null when the button was never stored.
        /// </summary>
        private static Task<PersonalAlertButton> StoredAsync(string address) =>
            DiContainer.Default.Resolve<IDao>().Find<PersonalAlertButton>(b => b.DeviceIdentifier == address);

        private static async Task WaitUntilAsync(Func<Task<bool>> condition)
        {
            // Polls every 50 ms for up to 30 seconds, failing with "timed out".
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Only emergencies raised by a button count here.
        /// </summary>
        private static List<EmergencyEvent> ButtonEmergencies() =>
            OrganizationConnection.Instance.Events.All.OfType<EmergencyEvent>().Where(e => e.IsEventFromBLEButton).ToList();

        [Fact]
        public async Task APairedButtonsTripleClickSendsAnEmergency()
        {
            var org = await Session.ConnectNewUserAsync();
            // The emergency must carry this position; its latitude is checked on the server's
            // event.
            StandInGeolocator.CurrentPosition = new Position { Latitude = 52.371, Longitude = 4.896, Accuracy = 12 };
            var button = Button("C0:FF:EE:00:01");
            StandInBLEScanner.DevicesInRange = new List<IBLEDevice> { button };

            var device = Assert.Single(await ScanAsync());
            // A manual connect returns true and stores a row under the organization's code with
            // ManualConnect status and the device's name, RSSI and battery.
            Assert.True(await PairedDeviceViewModel.Instance.ConnectBLEDeviceManualAsync(device));

            Assert.Same(button, PairedDeviceViewModel.Instance.ConnectedBLEDevice);
            var stored = await StoredAsync(button.DeviceAddress);
            Assert.Equal(org.Code, stored.OrgCode);
            Assert.Equal(ConnectionState.ManualConnect.ToString(), stored.ConnectionStatus);
            Assert.Equal(("Alert button", "-61", 87), (stored.DeviceName, stored.SignalStrength, stored.BatteryStrength));

            // Events sent before the presses are skipped, so exactly one new one is checked.
            var sentBefore = App.Server.UserEvents.Count;
            // Three presses in a row make the triple click, and the wait ends once the button's
            // emergency completes.
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            await WaitUntilAsync(() => Task.FromResult(ButtonEmergencies().Any(e => e.Status == UserEventStatus.Completed)));

            // The single new event is a Panic from this user at the set latitude.
            var sent = App.Server.UserEvents.Skip(sentBefore).Single();
            Assert.Equal("Panic", sent.Type);
            Assert.Equal(OrganizationConnection.Instance.User.UserId, sent.UserId);
            Assert.Equal(52.371, sent.Location.Latitude);

            // Unpairing keeps the row, marked as manually disconnected.
            await PairedDeviceViewModel.Instance.DisconnectBLEDeviceManualAsync();
            Assert.Null(PairedDeviceViewModel.Instance.ConnectedBLEDevice);
            Assert.Equal(ConnectionState.ManualDisconnect.ToString(), (await StoredAsync(button.DeviceAddress)).ConnectionStatus);
        }

        [Fact]
        public async Task ClicksCountOnlyWithinTheTimeWindowAndALostButtonIsNotOfferedForPairing()
        {
            await Session.ConnectNewUserAsync();
            StandInGeolocator.CurrentPosition = new Position { Latitude = 52.371, Longitude = 4.896, Accuracy = 12 };
            var button = Button("C0:FF:EE:00:02");
            var other = Button("C0:FF:EE:00:03");
            StandInBLEScanner.DevicesInRange = new List<IBLEDevice> { button };

            // Presses of a button that is not paired do nothing.
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            Assert.True(await PairedDeviceViewModel.Instance.ConnectBLEDeviceManualAsync(button));

            // Two presses, then one after the time window: no emergency; two more within it make three.
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            // Waiting the window plus half a second puts the third press outside it, so the count
            // starts again. The 200 ms pause gives an emergency time to appear if one were sent.
            await Task.Delay(TimeSpan.FromSeconds(StandInBLEConnectionManager.ClickTimeWindowSeconds + 0.5));
            Bluetooth.PressButton();
            await Task.Delay(200);
            Assert.Empty(ButtonEmergencies());
            Bluetooth.PressButton();
            Bluetooth.PressButton();
            await WaitUntilAsync(() => Task.FromResult(ButtonEmergencies().Count == 1));

            // The button goes out of range: it stays paired (auto-disconnected) and a scan does not offer it again.
            Bluetooth.LoseConnection();
            // Losing the connection is polled until the row reads AutoDisconnect.
            await WaitUntilAsync(async () => (await StoredAsync(button.DeviceAddress)).ConnectionStatus == ConnectionState.AutoDisconnect.ToString());
            StandInBLEScanner.DevicesInRange = new List<IBLEDevice> { button, other };
            // The scan offers only the other button; the paired one is left out.
            Assert.Equal(new[] { other.DeviceAddress }, (await ScanAsync()).Select(d => d.DeviceAddress));

            // A pairing that the device refuses (out of range) stores nothing.
            StandInBLEScanner.DevicesInRange = new List<IBLEDevice>();
            var gone = Button("C0:FF:EE:00:04");
            // With nothing in range the connect returns false.
            Assert.False(await PairedDeviceViewModel.Instance.ConnectBLEDeviceManualAsync(gone));
            Assert.Null(await StoredAsync(gone.DeviceAddress));

            // Leaving the organization unpairs the button.
            await OrganizationConnection.DisconnectAsync();
            // Disconnecting the organization is polled until the row reads ManualDisconnect, and
            // no button is connected afterwards.
            await WaitUntilAsync(async () => (await StoredAsync(button.DeviceAddress)).ConnectionStatus == ConnectionState.ManualDisconnect.ToString());
            Assert.Null(PairedDeviceViewModel.Instance.ConnectedBLEDevice);
        }
    }
}
