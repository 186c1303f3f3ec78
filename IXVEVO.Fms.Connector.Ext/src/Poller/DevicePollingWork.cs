using System.Collections.Generic;
using Newtonsoft.Json;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Poller;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Device Polling Work
    /// </summary>
    public class DevicePollingWork
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePollingWork" /> class.
        /// </summary>
        /// <param name="devicePollingWorkId">The device polling work identifier for this polling work.</param>
        /// <param name="intervalInSeconds">The polling interval in seconds.</param>
        /// <param name="configItems">The configuration items.</param>
        /// <param name="correlationData">The correlation data.</param>
        [JsonConstructor]
        public DevicePollingWork(
            long devicePollingWorkId,
            int intervalInSeconds,
            IEnumerable<ConfigItem> configItems,
            Dictionary<string, string> correlationData)
        {
            // Used by Json.NET when reading stored work, so MVDeviceRequests stays null for
            // deserialized instances; only the five-argument constructor sets it.
            this.DevicePollingWorkId = devicePollingWorkId;
            this.IntervalInSeconds = intervalInSeconds;
            // The sequence and dictionary are kept by reference, not copied, so later changes by
            // the caller show through this instance.
            this.ConfigItems = configItems;
            this.CorrelationData = correlationData;
        }

        /// <summary>
        /// Same as the JSON constructor but also carries the multi-value requests; callers that
        /// need MVDeviceRequests must use this overload.
        /// </summary>
        public DevicePollingWork(
            long devicePollingWorkId, 
            int intervalInSeconds, 
            IEnumerable<ConfigItem> configItems, 
            Dictionary<string, string> correlationData,
            IEnumerable<MVDevicePollingRequestData> mvDeviceRequests)
        {
            this.DevicePollingWorkId = devicePollingWorkId;
            this.IntervalInSeconds = intervalInSeconds;
            this.ConfigItems = configItems;
            this.CorrelationData = correlationData;
            this.MVDeviceRequests = mvDeviceRequests;
        }

        /// <summary>
        /// Gets the device polling work identifier.
        /// </summary>
        /// <value>
        /// The device polling work identifier.
        /// </value>
        public long DevicePollingWorkId { get; }

        /// <summary>
        /// Gets the correlation data.
        /// </summary>
        /// <value>
        /// The correlation data.
        /// </value>
        public IDictionary<string, string> CorrelationData { get; }

        /// <summary>
        /// Gets or sets the interval in seconds.
        /// </summary>
        /// <value>
        /// The interval in seconds.
        /// </value>
        public int IntervalInSeconds { get; set; }

        /// <summary>
        /// Gets the configuration items.
        /// </summary>
        /// <value>
        /// The configuration items.
        /// </value>
        public IEnumerable<ConfigItem> ConfigItems { get; }

        /// <summary>
        /// Null unless set through the five-argument constructor; consumers must handle a null
        /// sequence.
        /// </summary>
        public IEnumerable<MVDevicePollingRequestData> MVDeviceRequests { get; }
    }
}
