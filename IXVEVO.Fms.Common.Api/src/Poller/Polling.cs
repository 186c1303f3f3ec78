using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy.Poller
{
    /// <summary>
    /// Polling work from the cloud; its settings depend on the work type.
    /// </summary>
    public class PollingRequest
    {
        public PollingWorkType WorkType { get; set; }

        public object Settings { get; set; }
    }

    public class PollingResponse
    {
    }

    public enum PollingWorkType
    {
        GetPollingInstructions
    }

    /// <summary>
    /// The settings of GetPollingInstructions work: whether the saved polling states go back to pending.
    /// </summary>
    public class PollingInstructionSettings
    {
        public bool ResetState { get; set; }
    }

    /// <summary>
    /// One instruction of GET /ProxyAPI/Settings/PollingInstructions: what to poll and how often.
    /// Its data is a <see cref="DevicePollingData"/> or a <see cref="MVDevicePollingData"/> by type.
    /// </summary>
    public class PollingInstruction
    {
        public PollingInstructionType PollingInstructionType { get; set; }

        public object PollingData { get; set; }

        public int IntervalInSeconds { get; set; }

        public Dictionary<string, string> CorrelationData { get; set; }
    }

    public enum PollingInstructionType
    {
        DevicePolling,
        MultivendorDevicePolling
    }

    /// <summary>
    /// The config items to read from each of the devices of one polling work.
    /// </summary>
    public class DevicePollingData
    {
        public long DevicePollingWorkId { get; set; }

        public IEnumerable<long> DeviceIds { get; set; }

        public IEnumerable<ConfigItem> ConfigItems { get; set; }
    }

    /// <summary>
    /// The composite SNMP items to read from each multi-vendor device of one polling work.
    /// </summary>
    public class MVDevicePollingData
    {
        public long MVDevicePollingWorkId { get; set; }

        public IEnumerable<MVDevicePollingRequestData> MVDevicePollingRequests { get; set; }

        public IEnumerable<ConfigItem> ConfigItems { get; set; }
    }

    public class MVDevicePollingRequestData
    {
        public long DeviceId { get; set; }

        public IEnumerable<CompositeSnmpItem> MVSnmpItems { get; set; }
    }
}
