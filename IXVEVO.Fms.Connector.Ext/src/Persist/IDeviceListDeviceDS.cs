namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System.Collections.Generic;

    /// <summary>
    /// The public members of DeviceListDeviceDS, its one implementation.
    /// </summary>
    public interface IDeviceListDeviceDS
    {
        void UpsertDevices(IReadOnlyCollection<DSDeviceListDevice> devices);
        IReadOnlyCollection<DSDeviceListDevice> RetrieveDevices();
        void RemoveDevices(IReadOnlyCollection<DSDeviceListDevice> devices);
        void DropCollection();
        void Dispose();
    }
}
