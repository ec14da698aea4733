// Stands in for the app projects' IBLEDevice: a Bluetooth LE alert button the OS reports while scanning.
using GarvaRel.Shared.Interface;

namespace GarvaRel.Stubs.Platform
{
    public class StandInBLEDevice : IBLEDevice
    {
        public string DeviceName { get; set; }
        public string DeviceAddress { get; set; }
        public string DeviceRSSI { get; set; }
        public int DeviceBattery { get; set; }
        public string DeviceSNo { get; set; }
        public bool Isconnected { get; set; }
    }
}
