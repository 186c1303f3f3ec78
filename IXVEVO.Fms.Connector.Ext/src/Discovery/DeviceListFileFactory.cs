/*
 * Creates a DeviceListFile for the given path, behind the IDeviceListFile interface.
 */
namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using Connector.Base;

    public class DeviceListFileFactory : IDeviceListFileFactory
    {

        public IDeviceListFile Create(string path)
        {
            return new DeviceListFile(path);
        }
    }
}
