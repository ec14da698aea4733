// Stands in for the app projects' start-up wiring: registers every implementation the shared code resolves from DiContainer, the project's own and the stand-ins alike.
using GarvaRel.Shared.Db;
using GarvaRel.Shared.FileManager;
using GarvaRel.Shared.Implementation;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.JailbreakDetection;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Plugin.Geolocator;

namespace GarvaRel.Stubs.Platform
{
    public static class PlatformRegistration
    {
        // workingFolder: the app's private folder (created if missing); its documents go in workingFolder/Documents.
        public static void Register(string workingFolder)
        {
            var container = DiContainer.Default;
            // A phone always has a documents folder; the app's log file (FileLogger) is written there.
            System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments, System.Environment.SpecialFolderOption.Create));

            // The project's own implementations.
            container.Register<IDao>(new Dao());
            container.Register<IRestClientFactory>(() => new RestClient());
            container.Register<RestClientFactory>((baseUrl, headers) => new RestClient(baseUrl, headers));
            container.Register<IPlatformFeatures>(new VanillaPlatformFeatures());

            // The device.
            container.Register<global::Shared.Interface.IEnvironment>(new StandInEnvironment(workingFolder));
            container.Register<IDeviceUtils>(new StandInDeviceUtils(workingFolder));
            container.Register<IFileHandler>(new StandInFileHandler());
            container.Register<IFileManager>(new StandInFileManager());
            container.Register<ILocalize>(new StandInLocalize());
            container.Register<IJailbreakDetection>(new StandInJailbreakDetection());
            container.Register<ISimService>(new StandInSimService());
            container.Register<IBLEScanner>(new StandInBLEScanner());
            container.Register<IBLEConnectionManager>(new StandInBLEConnectionManager());
            container.Register<IDeviceBluetoothState>(new StandInDeviceBluetoothState());
            container.Register<IHttpMessageHandlerFactory>(new StandInHttpMessageHandlerFactory());
            container.Register<IMediaTaskFactory>(new StandInMediaTaskFactory());
            container.Register<global::Shared.Interface.IDistanceCalculator>(new HaversineDistanceCalculator());

            CrossConnectivity.Current = new StandInConnectivity();

            var geolocator = new StandInGeolocator();
            CrossGeolocator.Current = geolocator;
            container.Register<IGeolocationManager>(geolocator);
            container.Register<IGeocoder>(new StandInGeocoder());

            CrossFingerprint.Current = new StandInFingerprint();
            container.Register<IUserBiometricAuthentication>(new StandInBiometricAuthentication());

            // The OS services and other apps.
            container.Register<IAppCenter>(new StandInAppCenter());
            container.Register<IExternalAppServices>(new StandInExternalAppServices());
            container.Register<ILocalNotification>(new StandInLocalNotification());
            container.Register<IAppShortcut>(new StandInAppShortcut());
            container.Register<IApplicationConfig>(new StandInApplicationConfig());

            // The screens.
            container.Register<IBusyIndicatorFactory>(new StandInBusyIndicatorFactory());
            container.Register<IVersionUpdateUI>(new StandInVersionUpdateUI());
            container.Register<IJailbreakIntimationUi>(new StandInJailbreakIntimationUi());
            container.Register<IUserAuthenticationIntimationUi>(new StandInUserAuthenticationIntimationUi());
            container.Register<ISendLocationWithResponseUi>(new StandInSendLocationWithResponseUi());
            container.Register<ILocationTrackingIntimationUi>(new StandInLocationTrackingIntimationUi());
        }
    }
}
