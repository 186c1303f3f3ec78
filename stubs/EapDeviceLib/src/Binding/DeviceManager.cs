// Stand-in for the device library EapDeviceLib's bindings (EapDeviceLib.Binding): the device
// models the library supports, the "model" lines of its data file EapDeviceLib.data.
using System.Collections.Generic;
using System.Linq;

namespace EapDeviceLib.Binding
{
    public class DeviceManager
    {
        public static DeviceManager Instance { get; } = new DeviceManager();

        private DeviceManager()
        {
        }

        public IEnumerable<SupportedDevice> SupportedDevices =>
            EapDeviceManager.Table.Models.Select(model => new SupportedDevice(model)).ToList();
    }

    public class SupportedDevice
    {
        public SupportedDevice(string productName)
        {
            ProductName = productName;
        }

        public string ProductName { get; }
    }
}
