/*
 * Backs a screen where the user picks personal target devices for an alert. The constructor takes
 * the device map from the alert context's template. Init copies that map into a private working
 * map, builds a grouped list of headers and entries for personal devices, and invokes the reload
 * callback. User toggles change only the working map, which can be serialized and later restored.
 * UpdateTargetDevices then writes the working map back to the template. A mass device that is
 * already selected in the template counts as a target, even though mass devices are never listed.
 */
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using Res;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarvaRel.Shared.ViewModel.PublishAlert
{
    public class TargetDevicesViewModel : ViewModel
    {
        /// <summary>
        /// Null until Init or the string overload of UpdateWorkingDeviceDictionary builds it.
        /// </summary>
        public List<BaseEntry> TargetDevicesList { get; private set; }
        public String ScreenTitle { get { return strings.personal_devices; } }
        public Dictionary<String, TargetDevice> DeviceDictionary { get; set; }
        /// <summary>
        /// Until Init runs this map is empty, so IsAnyDeviceTargetted can only report the mass
        /// flag.
        /// </summary>
        private Dictionary<String, TargetDevice> WorkingDeviceDictionary = new Dictionary<String, TargetDevice>();
        public bool IsMassDeviceselected { get; set; }
        public Action ReloadData;

        Model.Publish.PublishAlertContext alertContext;

        public TargetDevicesViewModel(Model.Publish.PublishAlertContext alertContext, Action reloadData)
        {
            this.alertContext = alertContext;
            ReloadData = reloadData;
            DeviceDictionary = alertContext.Scenario.AlertTemplate.Devices;

            // Check if mass device has any device selected
            if (DeviceDictionary.Where(d => d.Value.Selected && d.Value.Type.ToLower().Equals("mass")).ToDictionary(p => p.Key, p => p.Value).Count() > 0)
            {
                // Set once here from the template's map, not from the working copy, so later
                // toggles never change it; the type test ignores case.
                IsMassDeviceselected = true;
            }
        }

        public string GetSerializedWorkingDeviceDictionary()
        {
            return JsonConvert.SerializeObject(WorkingDeviceDictionary);
        }

        public void UpdateTargetDevices()
        {
            // Hands the working map itself, not a copy, to the template, so edits made to that
            // same map afterwards also show in the template.
            alertContext.Scenario.AlertTemplate.Devices = WorkingDeviceDictionary;
        }

        public void Init()
        {
            // Working Device Dictionary which would be updated on user toggle changes and then updated in Routemessage page after errors if any
            CreateWorkingDeviceDictionary();
            GroupTargetDevices(WorkingDeviceDictionary);
            ReloadData.Invoke();
        }

        private void GroupTargetDevices(Dictionary<String, TargetDevice> devicesDictionary)
        {
            // Only personal devices are listed, grouped in the order GroupBy first meets each
            // group name; for example A(G1), B(G2), C(G1) gives Header G1, A, C, Header G2, B.
            var devices = devicesDictionary.Values.Where(t => t.Type.ToLower().Equals("personal")).GroupBy(pd => pd.DeviceGroupName).ToList();
            TargetDevicesList = new List<BaseEntry>();
            foreach (var pdGroup in devices)
            {
                var key = pdGroup.Key;
                TargetDevicesList.Add(new Header(key));
                TargetDevicesList.AddRange(pdGroup.Select(dg => new ListEntry(new Model.Iws.Target(dg.DeviceCommonName, dg.DeviceName, dg.DeviceCommonName, dg.Type), alertContext)));
            }
        }

        public void CreateWorkingDeviceDictionary()
        {
            WorkingDeviceDictionary = null;
            WorkingDeviceDictionary = new Dictionary<String, TargetDevice>();

            foreach (var kvp in DeviceDictionary)
            {
                // A field-by-field copy, so toggling Selected in the working map leaves the
                // template's device objects untouched.
                TargetDevice giveCopyTargetDevice = new TargetDevice();
                giveCopyTargetDevice.DeliveryPriority = kvp.Value.DeliveryPriority;
                giveCopyTargetDevice.DeviceCommonName = kvp.Value.DeviceCommonName;
                giveCopyTargetDevice.DeviceGroupCommonName = kvp.Value.DeviceGroupCommonName;
                giveCopyTargetDevice.DeviceGroupName = kvp.Value.DeviceGroupName;
                giveCopyTargetDevice.DeviceName = kvp.Value.DeviceName;
                giveCopyTargetDevice.Selected = kvp.Value.Selected;
                giveCopyTargetDevice.Type = kvp.Value.Type;
                WorkingDeviceDictionary.Add(kvp.Key, giveCopyTargetDevice);
            }
        }

        public void UpdateWorkingDeviceDictionary(string deviceCommonName, bool isSelected)
        {
            if (WorkingDeviceDictionary.ContainsKey(deviceCommonName))
            {
                WorkingDeviceDictionary[deviceCommonName].Selected = isSelected;
            }
            else
            {
                Logger.Error("TargetDeviceListAdapter: Device Commonname Should be available");
            }
        }

        public bool IsAnyDeviceTargetted()
        {
            // True if any working device of any type is selected, or if the mass flag was set at
            // construction.
            if (WorkingDeviceDictionary.Values.Where(t => t.Selected).Select(dn => dn.DeviceName).ToList().Count > 0 || this.IsMassDeviceselected)
            {
                return true;
            }

            return false;
        }

        public void UpdateWorkingDeviceDictionary(String serialized)
        {
            // Replaces the whole working map, then rebuilds the list and reloads as Init does,
            // without copying from the template.
            WorkingDeviceDictionary = JsonConvert.DeserializeObject<Dictionary<string, TargetDevice>>(serialized);
            GroupTargetDevices(WorkingDeviceDictionary);
            ReloadData.Invoke();
        }
    }
}
