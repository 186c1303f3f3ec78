using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// A schedule for performing a discovery on the local network.
    /// </summary>
    public class ScheduledDiscovery
    {
        /// <summary>
        /// Unique identifier for the schedule.
        /// </summary>
        public int ScheduleId { get; set; }

        /// <summary>
        /// Settings to use for the discovery.
        /// </summary>
        public DeviceDiscoverySettings Settings { get; set; }

        /// <summary>
        /// Info about the last time the discovery ran.
        /// </summary>
        public DiscoveryScheduleInfo Info { get; set; }
    }

    /// <summary>
    /// Status info for a scheduled discovery.
    /// </summary>
    public class DiscoveryScheduleInfo
    {
        /// <summary>
        /// Last date/time where we ran this discovery.
        /// </summary>
        public DateTime? LastRun { get; set; }

        /// <summary>
        /// Next date/time where we want to run this discovery, as determined by its settings.
        /// </summary>
        public DateTime? NextRun { get; set; }

        /// <summary>
        /// Number of devices found the last time we ran the discovery.
        /// </summary>
        public int DeviceFound { get; set; }

        /// <summary>
        /// How long it took to run the discovery the last time.
        /// </summary>
        public TimeSpan? ElapsedTime { get; set; }
    }

    /// <summary>
    /// Details about a scheduled discovery.
    /// </summary>
    public class DeviceDiscoverySettings
    {
        /// <summary>
        /// Whether the discovery should be specified through given ranges or automatically discovered.
        /// </summary>
        public DiscoveryType DiscoveryType { get; set; }

        /// <summary>
        /// How often to run this discovery.
        /// </summary>
        public DiscoveryRecurrence Recurrence { get; set; }

        /// <summary>
        /// The IP Ranges to search, if we're not looking for devices.
        /// </summary>
        public IEnumerable<IPAddressRange> AddressRanges { get; set; }
    }

    /// <summary>
    /// Addresses are strings here; they are validated only when a Specified discovery is started.
    /// </summary>
    public class IPAddressRange
    {
        /// <summary>
        /// The IP address to start the discovery scan at.  "0.0.0.0" if you don't have an address range.
        /// </summary>
        public string StartAddress { get; set; }
        /// <summary>
        /// The IP address to end the discovery scan at. "0.0.0.0" if you don't have an address range.
        /// </summary>
        public string EndAddress { get; set; }
    }
}
