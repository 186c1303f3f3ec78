namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// The public members of DevicePollingWorkManager, its one implementation.
    /// </summary>
    public interface IDevicePollingWorkManager
    {
        Task<IEnumerable<OverdueDevicePollingWork>> RetrieveOverdueWorkAsync(int overdueWorkCount);
        Task SetupRetryPollingWorkAsync(long devicePollingWorkId, long deviceId);
        Task ResetStateOnSuccessfulPollAsync(long devicePollingWorkId, long deviceId);
        /// <summary>
        /// The only synchronous member.
        /// </summary>
        void SetPollingInProgressState(long devicePollingWorkId, long deviceId);
        Task<int> PollingRetryCountAsync(long devicePollingWorkId, long deviceId);
        /// <summary>
        /// Takes the same id pair as the retry count.
        /// </summary>
        Task<bool> PollingRetryThresholdReachedAsync(long devicePollingWorkId, long deviceId);
    }
}
