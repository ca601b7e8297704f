// Stand-in for Plugin.DeviceInfo, which no registry here serves: the device is this machine, and
// its id is the machine's own stable id.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }

    public class DeviceInfoImplementation
    {
        public string Id
        {
            get
            {
                const string machineIdFile = "/etc/machine-id";
                return File.Exists(machineIdFile) ? File.ReadAllText(machineIdFile).Trim() : Environment.MachineName;
            }
        }
    }
}
