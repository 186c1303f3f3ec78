namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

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
