namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;

    /// <summary>
    /// The public members of DevicePollerConfig, its one implementation.
    /// </summary>
    public interface IDevicePollerConfig
    {
        TimeSpan Interval { get; }
        TimeSpan InitialDelay { get; }
        int MaximumOverdueWorkCount { get; }
        TimeSpan DeviceManagerTaskWaitTime { get; }
        TimeSpan BaseRequeueTime { get; }
        TimeSpan MaximumRequeueTime { get; }
        double RequeueTimeMultiplier { get; }
    }
}
