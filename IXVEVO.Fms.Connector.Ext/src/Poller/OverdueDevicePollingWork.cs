using System.Collections.Generic;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Container for device polling work
    /// </summary>
    public class OverdueDevicePollingWork
    {
        /// <summary>
        /// Gets or sets the interval in seconds.
        /// </summary>
        /// <value>
        /// The interval in seconds.
        /// </value>
        public long IntervalInSeconds { get; set; }

        /// <summary>
        /// Gets or sets the polling schedule identifier.
        /// </summary>
        /// <value>
        /// The polling schedule identifier.
        /// </value>
        public long DevicePollingWorkId { get; set; }

        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        /// <value>
        /// The device identifier.
        /// </value>
        public long DeviceId { get; set; }


        /// <summary>
        /// Gets the configuration items.
        /// </summary>
        /// <value>
        /// The configuration items.
        /// </value>
        public IEnumerable<ConfigItem> ConfigItems { get; internal set; }

        /// <summary>
        /// Gets or sets the correlation data.
        /// </summary>
        /// <value>
        /// The correlation data.
        /// </value>
        public Dictionary<string, string> CorrelationData { get; set; }

        /// <summary>
        /// Multi-value SNMP items sent in the request; they are passed to the request as given,
        /// with no null check.
        /// </summary>
        public IEnumerable<CompositeSnmpItem> CompositeSnmpItems { get; internal set; }
    }
}
