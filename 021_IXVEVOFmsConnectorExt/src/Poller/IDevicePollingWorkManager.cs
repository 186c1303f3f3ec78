namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Api.Proxy.Poller;
    using IXVEVO.Fms.Common.Code;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// The public members of DevicePollingWorkManager, its one implementation.
    /// </summary>
    public interface IDevicePollingWorkManager
    {
        Task<IEnumerable<OverdueDevicePollingWork>> RetrieveOverdueWorkAsync(int overdueWorkCount);
        Task SetupRetryPollingWorkAsync(long devicePollingWorkId, long deviceId);
        Task ResetStateOnSuccessfulPollAsync(long devicePollingWorkId, long deviceId);
        void SetPollingInProgressState(long devicePollingWorkId, long deviceId);
        Task<int> PollingRetryCountAsync(long devicePollingWorkId, long deviceId);
        Task<bool> PollingRetryThresholdReachedAsync(long devicePollingWorkId, long deviceId);
    }
}
