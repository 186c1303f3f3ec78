namespace IXVEVO.Fms.Connector.Ext.Discovery
{

    /// <summary>
    /// The public members of DeviceListFileFactory, its one implementation.
    /// </summary>
    public interface IDeviceListFileFactory
    {
        IDeviceListFile Create(string path);
    }
}
