/*
 * Loads everything needed to publish an alert from one template, then publishes it.
 * GetTemplateDetailAsync gets the publishing service and fetches, in a fixed order, the
 * distribution lists, their hierarchy, the organization's devices, the severity and type
 * dictionaries and the scenario, stopping at the first failed response. It then builds a device
 * dictionary that marks which devices the template selects, and passes all of it to
 * ScenarioMapper, whose result is kept in the scenario field. PublishAlertAsync sends that stored
 * scenario through a UserTaskRunner, so it depends on an earlier successful load.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Interface.Publishing;
using GarvaRel.Shared.Model.Iws;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Network.Iws;
using GarvaRel.Shared.UserTasks;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Model.Publish
{
    public class PublishAlertContext
    {
        /// <summary>
        /// Obtained again at the start of each GetTemplateDetailAsync call; it is null until then.
        /// </summary>
        private IPublishingService publishService;

        private readonly string scenarioId;
        private readonly OrganizationConnection orgConnection;
        private readonly UserTaskRunner runner;
        private Scenario scenario;

        public virtual Scenario Scenario => scenario;

        /// <summary>
        /// Set only when the distribution list fetch succeeds; DistributionLists below exposes the
        /// same list read-only.
        /// </summary>
        public List<Target> distributionLists;
        public IReadOnlyList<Target> DistributionLists => distributionLists;

        /// <summary>
        /// Keyed by DeviceCommonName, filled with Add and not cleared, so a key already present
        /// makes Add throw ArgumentException. That happens with a repeated name in the device list,
        /// or with a second load on the same instance.
        /// </summary>
        private Dictionary<string, TargetDevice> deviceDictionary = new Dictionary<string, TargetDevice>();


        //hierarchy of DistributionLists
        private List<RemoteHierarchyNode> dlHierarchy;

        /// <summary>
        /// All of the organization's devices as returned by GetDevices; the API matching path sets
        /// Selected on these same objects.
        /// </summary>
        private List<TargetDevice> devices;

        private RemoteScenario remoteScenario;

        /// <summary>
        /// Null until the severity fetch succeeds; TypeDictionary below follows the same rule for
        /// the type fetch.
        /// </summary>
        private Dictionary<string, string> severityDictionary;
        public Dictionary<string, string> SeverityDictionary => severityDictionary;

        private Dictionary<string, string> typeDictionary;
        public Dictionary<string, string> TypeDictionary => typeDictionary;

        /// <summary>
        /// Construct a new <see cref="PublishAlertContext"/>.
        /// </summary>
        /// <param name="orgConnection">The <see cref="OrganizationConnection"/> to use for network operations.</param>
        /// <param name="scenarioId">The ID of the template to fetch.</param>
        public PublishAlertContext(OrganizationConnection orgConnection, string scenarioId)
        {
            this.scenarioId = scenarioId;
            this.orgConnection = orgConnection;

            // One runner per context, using the same connection, and reused by every publish call.
            runner = new UserTaskRunner(orgConnection);
        }

        /// <summary>
        /// Loads template detail from IWSServer,
        /// maps it to a Scenario model and returns it in the response.
        /// </summary>
        /// <param name="executeOnError">The async code to execute if an error occurs.</param>
        /// <param name="token">The <see cref="CancellationToken"/> to watch.</param>
        public virtual async Task<RemoteIWSAPIResponse<Scenario>> GetTemplateDetailAsync(System.Func<Error, Task<bool>> executeOnError, CancellationToken token = default)
        {
            publishService = await orgConnection.GetPublishService();
            // Starts empty; each early return below sets only ErrorStatusCode and leaves Result at
            // its default, so callers check the status before reading Result.
            var pkgdResponse = new RemoteIWSAPIResponse<Scenario>();

            // The first failed fetch ends the sequence; fields set by earlier successful fetches
            // keep their values.
            var pkgdResultDistributionLists = await publishService.GetDistributionListsAsync(executeOnError, token);

            if (pkgdResultDistributionLists.IsResponseSuccess())
            {
                distributionLists = pkgdResultDistributionLists.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = pkgdResultDistributionLists.ErrorStatusCode;
                return pkgdResponse;
            }

            var pkgdHierarchyResult = await publishService.GetDistributionListsHierarchy(executeOnError, token);
            if (pkgdHierarchyResult.IsResponseSuccess())
            {
                dlHierarchy = pkgdHierarchyResult.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = pkgdHierarchyResult.ErrorStatusCode;
                return pkgdResponse;
            }

            var pkgDevices = await publishService.GetDevices(executeOnError, token);
            if (pkgDevices.IsResponseSuccess())
            {
                devices = pkgDevices.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = pkgDevices.ErrorStatusCode;
                return pkgdResponse;
            }

            var pkgdSeverityResult = await publishService.GetAlertSeverityDictionaryAsync(executeOnError, token);
            if (pkgdSeverityResult.IsResponseSuccess())
            {
                severityDictionary = pkgdSeverityResult.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = pkgdSeverityResult.ErrorStatusCode;
                return pkgdResponse;
            }

            var pkgdTypeResult = await publishService.GetAlertTypeDictionaryAsync(executeOnError, token);
            if (pkgdTypeResult.IsResponseSuccess())
            {
                typeDictionary = pkgdTypeResult.Result;
            }
            else
            {
                pkgdResponse.ErrorStatusCode = pkgdTypeResult.ErrorStatusCode;
                return pkgdResponse;
            }

            var pkgdScenarioResult = await publishService.GetScenarioAsync(scenarioId, executeOnError, token);
            if (pkgdScenarioResult.IsResponseSuccess())
            {
                remoteScenario = pkgdScenarioResult.Result;
            }
            else
            {
                // A not-found scenario is reported as IWSAPIInvalidAlertTemplate; every other
                // failure code is passed on unchanged.
                if (pkgdScenarioResult.ErrorStatusCode == Error.NotFound)
                {
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIInvalidAlertTemplate;
                }
                else
                {
                    pkgdResponse.ErrorStatusCode = pkgdScenarioResult.ErrorStatusCode;
                }

                return pkgdResponse;
            }
			
            //Get the list of selected devices for particular scenario from response
            var selectedDevices = remoteScenario.AlertTemplate.DeliverySettings.Device.ToList();

            // The platform feature picks the matching rule. The API path matches ignoring case,
            // compares mass devices by group name and marks the fetched objects. The SDK path
            // matches exactly and builds new copies that also carry the delivery priority.
            if (DiContainer.Default.Resolve<IPlatformFeatures>().IsPublishingAPISupported())
            {
                CreateDeviceDictionaryForAPI(selectedDevices, devices);
            }
            else
            {
                CreateDeviceDictionaryForSDK(selectedDevices, devices);
            }

            // Mapping runs only after every fetch above has succeeded; its output becomes the
            // scenario that PublishAlertAsync later sends.
            var scenarioMapper = new ScenarioMapper(remoteScenario, distributionLists, dlHierarchy, deviceDictionary);
            scenario = scenarioMapper.GetScenario();
            pkgdResponse.Result = scenario;
            pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            return pkgdResponse;
        }

        /// <summary>
        /// Function to create Device Objects to SelectedDevices Dictionary as per SDK
        /// </summary>
        /// <param name="remoteDevicesList"> Device List from remote scenario object</param>
        /// <param name="targetDevicesList">Device List from get Devices by org response</param>
        private void CreateDeviceDictionaryForSDK(List<RemoteDevice> remoteDevicesList, List<TargetDevice> targetDevicesList)
        {
            // Every organization device gets an entry, selected or not; the inner loop stops at
            // the first template device whose CommonName equals DeviceCommonName by ordinal,
            // case-sensitive comparison.
            foreach (var targetDevice in targetDevicesList)
            {
                var isActive = false;
                string deliveryPriority = "";
                var device = new TargetDevice();
                foreach (RemoteDevice remoteDevice in remoteDevicesList)
                {
                    if (remoteDevice.CommonName.Equals(targetDevice.DeviceCommonName))
                    {
                        isActive = true;
                        deliveryPriority = remoteDevice.DeliveryPriority;
                        break;
                    }
                }

                // A null or empty priority leaves DeliveryPriority at its default, both for
                // unselected devices and for selected ones whose template entry has no priority.
                if (!string.IsNullOrEmpty(deliveryPriority))
                {
                    device.DeliveryPriority = deliveryPriority;
                }

                device.Type = targetDevice.Type;
                device.DeviceGroupCommonName = targetDevice.DeviceGroupCommonName;
                device.DeviceName = targetDevice.DeviceName;
                device.DeviceCommonName = targetDevice.DeviceCommonName;
                device.Selected = isActive;
                device.DeviceGroupName = targetDevice.DeviceGroupName;
                deviceDictionary.Add(targetDevice.DeviceCommonName, device);
            }
        }

        /// <summary>
        /// Function to create Device Objects to SelectedDevices Dictionary as per publishing API
        /// </summary>
        /// <param name="selectedDevicesList"> Device List from remote scenario object</param>
        /// <param name="enabledDevicesList">Device List from get Devices by org response</param>
        private void CreateDeviceDictionaryForAPI(List<RemoteDevice> selectedDevicesList, List<TargetDevice> enabledDevicesList)
        {
            // These are the fetched objects themselves, so setting Selected also changes them in
            // devices. A device with no match keeps the Selected value it arrived with, and no
            // delivery priority is copied.
            foreach (TargetDevice device in enabledDevicesList)
            {
                foreach (RemoteDevice selectedDevice in selectedDevicesList)
                {
                    // For a mass device the group name is compared: Type "mass" with
                    // DeviceGroupCommonName "G1" is selected by a template entry "g1", yet the
                    // dictionary key below is still DeviceCommonName.
                    string commonName = GetDeviceCommonName(device, device.Type);
                    if (selectedDevice.CommonName.Equals(commonName, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        device.Selected = true;
                        break;
                    }
                }

                deviceDictionary.Add(device.DeviceCommonName, device);
            }
        }


        /// <summary>
        /// Returns the group common name when the type is exactly "mass" (ordinal, case-sensitive),
        /// otherwise the device's own common name.
        /// </summary>
        private string GetDeviceCommonName(TargetDevice device, string deviceType)
        {
            if (deviceType.Equals("mass"))
            {
                return device.DeviceGroupCommonName;
            }
            return device.DeviceCommonName;
        }

        /// <summary>
        /// Sends to IWS-Server for publishing alert.
        /// </summary>
        /// <param name="executeOnError">The async code to execute if an error occurs.</param>
        public virtual async Task<RemoteIWSAPIResponse<AlertData>> PublishAlertAsync(System.Func<Error, Task<bool>> executeOnError)
        {
            // Passes no token, so publishing can't be cancelled through this entry point.
            return await PublishAsync(executeOnError);
        }

        /// <summary>
        /// Helper method to publish the current <see cref="Model.Iws.AlertData"/>.
        /// </summary>
        /// <param name="executeOnError">The async code to execute if an error occurs.</param>
        /// <param name="token">The <see cref="CancellationToken"/> to watch.</param>
        private async Task<RemoteIWSAPIResponse<AlertData>> PublishAsync(System.Func<Error, Task<bool>> executeOnError, CancellationToken token = default)
        {
            // Publishes the scenario stored by the last successful GetTemplateDetailAsync; before
            // any such load that field is null.
            var publisher = new PublishAlertUserTask(orgConnection, scenario, executeOnError);

            // An exception from the run is logged by message only and not rethrown; the caller
            // still gets whatever publishingResponse holds afterwards.
            try
            {
                await runner.ExecuteAsync(publisher);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return publisher.publishingResponse;
        }
    }
}
