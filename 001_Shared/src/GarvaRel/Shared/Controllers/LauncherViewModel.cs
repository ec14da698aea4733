/*
 * Runs app launch: one-time initialization, reading the startup options, and then routing to email
 * handling, first-time registration, organization switching or home. The constructor stores
 * navigation callbacks supplied by the platform and resets the message bus, the error table and
 * the certificate handler. LaunchAsync runs InitAsync, which prepares the database and
 * paired-device state once per process, and then builds StartupOptions. It either reconnects to
 * the last active organization and opens home, or falls back to switching organization when there
 * was no earlier connection or connecting throws.
 */
using GarvaRel.Shared.Db;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using DSoft.Messaging;
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Controllers
{
    public class LauncherViewModel : ViewModel.ViewModel
    {
        /// <summary>
        /// Static, so it is shared by all instances for the life of the process; reads and writes
        /// go through initLock.
        /// </summary>
        private static bool isInitialized = false;
        private static readonly object initLock = new object();
        private static bool appStart;
        /// <summary>
        /// Reading this consumes the flag. The getter returns the stored value and resets it to
        /// false, so after setting it to true the first read gives true and the second gives false.
        /// </summary>
        public static bool AppStart
        {
            get
            {
                var start = appStart;
                appStart = false;
                return start;
            }
            set
            {
                appStart = value;
            }
        }

        public string ActiveOrganizationName { get; private set; }
        public OrganizationIcon Icon { get; private set; }

        /// <summary>
        /// Splash wait used when neither a notification nor an email click started the launch;
        /// those cases use 100 ms instead.
        /// </summary>
        readonly TimeSpan SplashInterval = TimeSpan.FromMilliseconds(500);
        readonly Action openFirstTimeRegistration;
        readonly Action<string> onConnectingToOrganization;
        readonly Action openHome;
        readonly Action openSwitchOrganization;
        readonly Action onEmailClicked;
        readonly NativeStartupOptions nativeStartupOptions;

        public LauncherViewModel(Action openFirstTimeRegistration,
                                 Action<string> onConnectingToOrganization,
                                 Action openHome,
                                 Action openSwitchOrganization,
                                 Action onEmailClicked,
                                 NativeStartupOptions nativeStartupOptions)
        {
            this.onEmailClicked = onEmailClicked;
            this.openFirstTimeRegistration = openFirstTimeRegistration;
            this.onConnectingToOrganization = onConnectingToOrganization;
            this.openHome = openHome;
            this.nativeStartupOptions = nativeStartupOptions;
            this.openSwitchOrganization = openSwitchOrganization;
            // InternalInit runs on every construction, unlike InitAsync, so each new view model
            // clears the message bus again.
            InternalInit();
        }

        private static void InternalInit()
        {
            MessageBus.Default.Clear("init message bus");
            Errors.Init();
            CertificateHandler.Init();
        }

        public static bool IsInitialized
        {
            get
            {
                lock (initLock)
                {
                    return isInitialized;
                }
            }
        }

        /// <summary>
        /// The flag is set inside the lock before any async work starts. A second concurrent call
        /// therefore returns at once, even while the first is still initializing the database, and
        /// IsInitialized reports true from that moment.
        /// </summary>
        async Task InitAsync()
        {
            Logger.Verbose("LauncherViewModel - Preparing to initialize");
            lock (initLock)
            {
                if (!isInitialized)
                {
                    isInitialized = true;
                }
                else
                {
                    Logger.Verbose("LauncherViewModel - already initialized, will not initialize again");
                    return;
                }
            }

            Logger.Verbose("LauncherViewModel - Initializing");
            var initilizer = new DbInit();
            await initilizer.InitAsync();
            await PairedDeviceViewModel.Instance.InitAsync();
        }

        /// <summary>
        /// When already connected, this skips straight to the crash report and home. Otherwise it
        /// loads the organization by the stored id, publishes its name and icon, and connects if
        /// the new registration flow is on or the organization has a RemotePssUrl. Without either,
        /// it opens first-time registration and returns before home.
        /// </summary>
        async Task ConnectAndOpenHomeAsync(StartupOptions startupOptions)
        {
            if (!OrganizationConnection.IsConnected)
            {
                var organization = await DiContainer.Default.Resolve<IDao>()
                                                                  .Find<Organization>(startupOptions.ActiveOrganizationId);
                ActiveOrganizationName = organization.Name;
                Icon = organization.Icon;
                // Icon may be null, in which case the callback receives null instead of a file
                // name.
                RunOnUiThread(() => onConnectingToOrganization?.Invoke(Icon?.FullFileName));
                if (Settings.Instance.UpgradeToNewRegistrationFlow)
                    await OrganizationConnection.ConnectAsync(organization);
                else if (organization.RemotePssUrl != null)
                    await OrganizationConnection.ConnectAsync(organization);
                else
                {
                    //not a new registration flow organization
                    RunOnUiThread(openFirstTimeRegistration);
                    return;
                }
            }

            // SendCrashReport is async void, so home opens without waiting for the upload;
            // failures are caught inside the method.
            SendCrashReport();
            RunOnUiThread(openHome);
        }

        /// <summary>
        /// A connection failure is handled here and turned into the organization-switch screen, so
        /// it does not reach the catch in LaunchAsync.
        /// </summary>
        async Task StartApp(StartupOptions startupOptions)
        {
            if (!startupOptions.WasConnected)
            {
                RunOnUiThread(openSwitchOrganization);
            }
            else
            {
                try
                {
                    await ConnectAndOpenHomeAsync(startupOptions);
                }
                catch (Exception e)
                {
                    await ErrorHandler.HandleAsync(e);
                    RunOnUiThread(openSwitchOrganization);
                }
            }

        }

        /// <summary>
        /// The report is tagged "AndroidCrash" when the platform name equals "Android" and
        /// "IOSCrash" otherwise. It is cleared only after the send returns, so a failed send keeps
        /// the text for the next launch.
        /// </summary>
        private async void SendCrashReport()
        {
            try
            {
                var crashText = Settings.Instance.CrashReport;
                if (!string.IsNullOrEmpty(crashText))
                {
                    var service = new SystemService(OrganizationConnection.Instance.Server);
                    if(DiContainer.Default.Resolve<global::Shared.Interface.IEnvironment>().PlatformName().Equals("Android"))
                       await service.SendCrashReport("AndroidCrash", crashText);
                    else
                        await service.SendCrashReport("IOSCrash", crashText);
                    Settings.Instance.ClearCrashReport();
                }
            }
            // Do not throw excpetion if crash report did not send
            catch (Exception ex)
            {
                Logger.Error($"======>   Crash report did not sent because of {ex.Message}, Will try to resent next loading");
            }
        }

        public async Task LaunchAsync()
        {
            // Checked before InitAsync, so "Application started" is logged only on the first
            // launch in the process.
            if (!IsInitialized)
            {
                Logger.Info($"Application started ");
            }
            await InitAsync();
            var startupOptions = await StartupOptions.CreateAsync(nativeStartupOptions);
            Logger.Info($"Application activated: " + startupOptions?.ToString());

            // An email click that is not an app start skips all organization routing. The email
            // callback is invoked directly, not through RunOnUiThread.
            if (startupOptions.EmailClicked && !startupOptions.AppStart)
            {
                onEmailClicked.Invoke();
                return;
            }

            if (!IsInitialized)
                await Task.Delay(startupOptions.NotificationClicked || startupOptions.EmailClicked
                                 ? TimeSpan.FromMilliseconds(100)
                                 : SplashInterval);
            try
            {
                // Without a verified email, registration opens and startup stops here, whatever
                // the connection state.
                if (startupOptions.HasVerifiedEmail == false)
                {
                    RunOnUiThread(openFirstTimeRegistration);
                    return;
                }
                await StartApp(startupOptions);
            }
            catch (Exception ex)
            {
                // The exception is passed to ErrorHandler and then rethrown, so the caller of
                // LaunchAsync still sees the failure.
                ErrorHandler.Handle(ex);
                throw ex;
            }
        }
    }
}
