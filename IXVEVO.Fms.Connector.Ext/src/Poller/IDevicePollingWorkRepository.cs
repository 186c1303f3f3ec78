namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of DevicePollingWorkCache, its one implementation.
    /// </summary>
    public interface IDevicePollingWorkRepository
    {
        Task SaveAsync(DevicePollingWork pollingWork);
        Task<ICollection<long>> GetAllIdsAsync();
        Task<DevicePollingWork> GetByIdAsync(long devicePollingWorkId);
        Task DeleteByIdAsync(long devicePollingWorkId);
        Task DeleteAllAsync();
    }
}
