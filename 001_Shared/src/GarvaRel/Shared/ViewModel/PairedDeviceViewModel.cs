/*
 * Manages the paired personal alert button: pairing and unpairing it over BLE, storing its state
 * as a PersonalAlertButton row and restoring it for the active organization on launch. InitAsync
 * resolves the connection manager and Bluetooth-state service and subscribes to their events, and
 * pairing depends on it having run. Device and Bluetooth events update ConnectedBLEDevice's
 * connected flag and the stored status, and Bluetooth coming back on triggers an automatic
 * reconnect. A triple click sends an emergency when the organization allows it, and an
 * organization disconnect message unpairs the device.
 */
using DSoft.Messaging;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.ViewModel
{
    public class PairedDeviceViewModel : ViewModel
    {
        /// <summary>
        /// Compared with the state string in BluetoothStateEventArgs; any other value is ignored.
        /// </summary>
        private const string BluetoothStateOff = "10";
        private const string BluetoothStateOn = "12";

        private IBLEConnectionManager connectionManager;
        private IDeviceBluetoothState deviceBluetoothState;
        /// <summary>
        /// Row whose ConnectionStatus is kept current; it is set on pairing or restore and cleared
        /// on unpairing.
        /// </summary>
        private PersonalAlertButton pairedButton;
        /// <summary>
        /// Set before any work, so InitAsync runs its body only once, even if that attempt throws.
        /// </summary>
        private bool isInitialized;

        public static PairedDeviceViewModel Instance { get; } = new PairedDeviceViewModel();

        /// <summary>
        /// The paired device, which need not be connected at the moment (its Isconnected flag
        /// tracks that); it is null when nothing is paired.
        /// </summary>
        public IBLEDevice ConnectedBLEDevice { get; private set; }

        /// <summary>
        /// Read and reset by OnOrganizationDisconnected, and when it is true the BLE service is
        /// left running.
        /// </summary>
        public bool ComingFromSwitchFlow { get; set; }

        private PairedDeviceViewModel()
        {
        }

        public async Task InitAsync()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            // Registered outside the try, so the disconnect handler exists even if resolving the
            // services fails.
            MessageBus.Default.Register<DisconnectEvent>(OnOrganizationDisconnected);

            try
            {
                connectionManager = DiContainer.Default.Resolve<IBLEConnectionManager>();
                connectionManager.OnDeviceAutoConnect += OnDeviceAutoConnect;
                connectionManager.OnDeviceAutoDisconnect += OnDeviceAutoDisconnect;
                connectionManager.SetThreeClickDetectionAction(OnThreeClicksDetected);

                deviceBluetoothState = DiContainer.Default.Resolve<IDeviceBluetoothState>();
                deviceBluetoothState.RegisterEventHandlers();
                deviceBluetoothState.OnDeviceBluetoothStateChanged += OnDeviceBluetoothStateChanged;

                await RestorePairedDeviceAsync();
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.InitAsync", e);
            }
        }

        // The device picked in the BLE device list: connect to it and keep it as the organization's paired button.
        public async Task<bool> ConnectBLEDeviceManualAsync(IBLEDevice device)
        {
            // Fails with false when the connection is not Success or anything throws, including
            // having no organization connection. Signal and battery are read only after
            // connecting, and the fields are set only once the row is saved.
            try
            {
                Logger.Info("PairedDeviceViewModel : Pairing device " + device.DeviceAddress);
                if (await connectionManager.ConnectBLEDeviceManualAsync(device) != ConnectionStatus.Success)
                {
                    Logger.Warn("PairedDeviceViewModel : Device did not connect");
                    return false;
                }

                var orgCode = OrganizationConnection.Instance.Configuration.Code;
                var address = device.DeviceAddress;
                var button = new PersonalAlertButton
                {
                    OrgCode = orgCode,
                    DeviceName = device.DeviceName,
                    DeviceIdentifier = address,
                    SignalStrength = await connectionManager.GetSignalStrengthAsync(device),
                    BatteryStrength = await connectionManager.GetBatteryStrengthAsync(device),
                    ConnectionStatus = ConnectionState.ManualConnect.ToString()
                };
                // Insert also gets a predicate matching the same org code and device address.
                await DiContainer.Default.Resolve<IDao>().Insert(button, b => b.OrgCode == orgCode && b.DeviceIdentifier == address);
                pairedButton = button;
                ConnectedBLEDevice = device;
                return true;
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.ConnectBLEDeviceManualAsync", e);
                return false;
            }
        }

        public async Task DisconnectBLEDeviceManualAsync()
        {
            var device = ConnectedBLEDevice;
            if (device == null)
            {
                return;
            }

            try
            {
                Logger.Info("PairedDeviceViewModel : Unpairing device " + device.DeviceAddress);
                // Cleared before the disconnect call so connection events arriving meanwhile are
                // ignored by OnConnectionChangedAsync.
                ConnectedBLEDevice = null;
                if (connectionManager != null && await connectionManager.DisconnectBLEDEviceManualAsync(device) == DisConnectionStatus.Failed)
                {
                    Logger.Warn("PairedDeviceViewModel : Device did not confirm the disconnection");
                }
                device.Isconnected = false;
                // A failed disconnect is only logged and the row is still marked ManualDisconnect,
                // so RestorePairedDeviceAsync will not bring it back.
                await UpdatePairedButtonStatusAsync(ConnectionState.ManualDisconnect);
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.DisconnectBLEDeviceManualAsync", e);
            }
            finally
            {
                // Cleared after the status update, even on error.
                pairedButton = null;
            }
        }

        private async Task RestorePairedDeviceAsync()
        {
            var dao = DiContainer.Default.Resolve<IDao>();
            var organization = await dao.Find<Organization>(Settings.Instance.ActiveOrganizationId);
            if (organization == null)
            {
                return;
            }

            var orgCode = organization.Code;
            var unpaired = ConnectionState.ManualDisconnect.ToString();
            // Any status other than ManualDisconnect, such as AutoDisconnect, still counts as
            // paired and is restored.
            var button = await dao.Find<PersonalAlertButton>(b => b.OrgCode == orgCode && b.ConnectionStatus != unpaired);
            if (button == null)
            {
                return;
            }

            Logger.Info("PairedDeviceViewModel : Restoring paired device " + button.DeviceIdentifier);
            pairedButton = button;
            ConnectedBLEDevice = new PairedBLEDevice(button);
            // With Bluetooth off, the reconnect waits for OnDeviceBluetoothStateChanged to see it
            // turn on.
            if (deviceBluetoothState.IsBluetoothEnabledInDevice())
            {
                connectionManager.ConnectBLEDeviceFromAppRelaunchAuto(ConnectedBLEDevice);
            }
        }

        private async Task UpdatePairedButtonStatusAsync(ConnectionState state)
        {
            var button = pairedButton;
            if (button == null)
            {
                return;
            }

            // Stored as the enum member's name.
            button.ConnectionStatus = state.ToString();
            await DiContainer.Default.Resolve<IDao>().Update(button);
        }

        private async void OnOrganizationDisconnected(object sender, MessageBusEvent e)
        {
            // The flag is captured and reset first, so it affects this one disconnect only.
            var fromSwitchFlow = ComingFromSwitchFlow;
            ComingFromSwitchFlow = false;
            try
            {
                await DisconnectBLEDeviceManualAsync();
                if (!fromSwitchFlow)
                {
                    connectionManager?.StopBLEService();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.OnOrganizationDisconnected", ex);
            }
        }

        private async void OnDeviceAutoConnect(object sender, EventArgs e)
        {
            await OnConnectionChangedAsync(true, ConnectionState.AutoConnect);
        }

        private async void OnDeviceAutoDisconnect(object sender, EventArgs e)
        {
            await OnConnectionChangedAsync(false, ConnectionState.AutoDisconnect);
        }

        /// <summary>
        /// Bluetooth off is handled like an automatic disconnect, Bluetooth on asks for a
        /// reconnect, and nothing happens when no device is paired.
        /// </summary>
        private async void OnDeviceBluetoothStateChanged(object sender, BluetoothStateEventArgs e)
        {
            var device = ConnectedBLEDevice;
            if (device == null || e == null)
            {
                return;
            }

            if (e.DeviceBluetoothState == BluetoothStateOff)
            {
                await OnConnectionChangedAsync(false, ConnectionState.AutoDisconnect);
            }
            else if (e.DeviceBluetoothState == BluetoothStateOn)
            {
                try
                {
                    connectionManager.ConnectBLEDeviceFromAppRelaunchAuto(device);
                }
                catch (Exception ex)
                {
                    ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.OnDeviceBluetoothStateChanged", ex);
                }
            }
        }

        /// <summary>
        /// Shared by auto-connect, auto-disconnect and Bluetooth off, it sets the device flag and
        /// then saves the status.
        /// </summary>
        private async Task OnConnectionChangedAsync(bool isConnected, ConnectionState state)
        {
            var device = ConnectedBLEDevice;
            if (device == null)
            {
                return;
            }

            try
            {
                Logger.Info("PairedDeviceViewModel : Device " + device.DeviceAddress + " " + state);
                device.Isconnected = isConnected;
                await UpdatePairedButtonStatusAsync(state);
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle("PairedDeviceViewModel.OnConnectionChangedAsync", e);
            }
        }

        private async void OnThreeClicksDetected()
        {
            try
            {
                var connection = OrganizationConnection.Instance;
                // Requires a connection, a paired device, emergencies enabled and
                // IsPersonalAlertButtonEnabledForVPS.
                if (connection == null || ConnectedBLEDevice == null
                    || !connection.Configuration.IsEmergencyEnabled || !connection.Configuration.IsPersonalAlertButtonEnabledForVPS)
                {
                    Logger.Warn("PairedDeviceViewModel : Three clicks detected but emergency is not available");
                    return;
                }

                Logger.Info("PairedDeviceViewModel : Three clicks detected, sending emergency");
                var emergencyEvent = await new ReportSender(connection).SendEmergencyAsync(CreateEmergencyLocationRequest(connection.Configuration), isEmergencyFromBLEButton: true);
                // Awaiting SendTask makes send failures land in the catch and get logged with
                // EventGenericSendEmergency.
                await emergencyEvent.SendTask;
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle(e, Error.EventGenericSendEmergency);
            }
        }

        /// <summary>
        /// Two or more timeouts give a TimedLocationRequest from the first two, so [10, 30] gives
        /// timed 10 and 30, while one timeout gives a LegacyLocationRequest. An empty array throws
        /// IndexOutOfRangeException, which OnThreeClicksDetected logs.
        /// </summary>
        private static ILocationRequest CreateEmergencyLocationRequest(Organization organization)
        {
            var timeouts = organization.EmergencyLocationTimeouts;
            if (timeouts.Length > 1)
            {
                return new TimedLocationRequest(organization.EmergencyLocationDesiredAccuracy, timeouts[0], timeouts[1]);
            }
            return new LegacyLocationRequest(organization.EmergencyLocationDesiredAccuracy, timeouts[0]);
        }

        /// <summary>
        /// Rebuilds an IBLEDevice from a stored row; DeviceSNo stays unset and Isconnected starts
        /// false until a connection event.
        /// </summary>
        private class PairedBLEDevice : IBLEDevice
        {
            public PairedBLEDevice(PersonalAlertButton button)
            {
                DeviceName = button.DeviceName;
                DeviceAddress = button.DeviceIdentifier;
                DeviceRSSI = button.SignalStrength;
                DeviceBattery = button.BatteryStrength;
            }

            public string DeviceName { get; set; }
            public string DeviceAddress { get; set; }
            public string DeviceRSSI { get; set; }
            public int DeviceBattery { get; set; }
            public string DeviceSNo { get; set; }
            public bool Isconnected { get; set; }
        }
    }
}
