using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.Alerts
{
    /// <summary>
    /// The subscription information saved on the FMS server.
    /// </summary>
    public class SubscriptionInfo
    {
        /// <summary>
        /// The last event sequence number received for the subscription. 
        /// This will be used as the starting point when a new event list get from device. 
        /// </summary>
        public int LastSequenceNumberReceived { get; set; }
        /// <summary>
        /// The event type subscriped from device.
        /// </summary>
        public string EventType { get; set; }
    }
}
