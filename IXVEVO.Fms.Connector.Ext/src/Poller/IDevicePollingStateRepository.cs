namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of DevicePollingStateCache, its one implementation.
    /// </summary>
    public interface IDevicePollingStateRepository
    {
        Task SaveAsync(DevicePollingState pollingState, bool resetState);
        /// <summary>
        /// Pairs with DeleteUntouchedRecordsAsync below, which acts on records not touched.
        /// </summary>
        Task SetAllTouchedStatesAsync(bool wasTouched);
        Task DeleteUntouchedRecordsAsync();
        Task<DevicePollingState> GetByIdsAsync(long devicePollingWorkId, long deviceId);
        Task<IList<DevicePollingState>> GetOverdueWorkAsync(int numberOfRecordsToRetrieve);
        /// <summary>
        /// These three are synchronous, unlike the members above.
        /// </summary>
        void ResetStateAfterSuccessfulPoll(long devicePollingWorkId, long deviceId);
        void SetPollingInProgressState(long devicePollingWorkId, long deviceId);
        void SetupRetryPollingWork(long devicePollingWorkId, long deviceId, DateTime nextPollingTime);
    }
}
