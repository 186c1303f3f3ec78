namespace IXVEVO.Fms.Connector.Ext.RealTimeEvents
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Connector.Ext.DeviceComm;

    /// <summary>
    /// Subscription contract models, excluded from coverage because they only carry data.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DeviceSubscription
    {
        public string Version { get; set; }

        public IEnumerable<Subscription> Subscriptions { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Subscription
    {
        public Guid SubscriptionId { get; set; }

        public Uri CallbackUri { get; set; }

        public string EventCategory { get; set; }

        /// <summary>
        /// The timeout and retry values carry no unit in the code, so they are passed through
        /// exactly as received.
        /// </summary>
        public int ConnectionTimeout { get; set; }

        public int RequestTimeout { get; set; }

        public int MaximumConsecutiveRetries { get; set; }

        public int RetryInterval { get; set; }

        public IEnumerable<Link> Links { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class Link
    {
        public string Rel { get; set; }

        public string Href { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public class CreatedSubscription
    {
        public string Version { get; set; }

        public Subscription Subscription { get; set; }
    }

    /// <summary>
    /// Object to notify that a device change event happened.
    /// </summary>
    public class DeviceEventInfo
    {
        /// <summary>
        /// Gets or sets the event type (name from epp events).
        /// It will be per event to avoid sending changes to devices that aren't part of a certain event
        /// </summary>
        public string EventType { get; set; }

        /// <summary>
        /// Gets or sets the device change data per device after it changed
        /// </summary>
        public IEnumerable<DeviceChangeNotificationData> DevicesToNotify { get; set; }

        /// <summary>
        /// Gets or sets the invalid devices with serial number.
        /// </summary>
        public IEnumerable<ProxyInvalidDevice> InvalidDevices { get; set; }
    }
}
