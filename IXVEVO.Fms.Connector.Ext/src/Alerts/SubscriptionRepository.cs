using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Connector.Ext.Alerts
{
    /// <summary>
    /// The connector's telemetry subscriptions, kept in memory for the life of the process: the token a callback
    /// must carry, and per subscription its event type and the last sequence number taken.
    /// </summary>
    public class SubscriptionRepository : ISubscriptionRepository
    {
        private readonly ConcurrentDictionary<string, SubscriptionInfo> subscriptions = new ConcurrentDictionary<string, SubscriptionInfo>();

        public string AuthenticationToken { get; set; }

        /// <summary>The subscription, or null when the connector holds none of that id.</summary>
        public SubscriptionInfo GetSubscription(string subscriptionId)
        {
            return subscriptionId != null && this.subscriptions.TryGetValue(subscriptionId, out var subscription) ? subscription : null;
        }

        /// <summary>Records that the event of this sequence number was taken (the highest one stays).</summary>
        public void AddSequenceNumbers(string subscriptionId, int sequenceNumber)
        {
            var subscription = this.GetSubscription(subscriptionId);
            if (subscription != null && sequenceNumber > subscription.LastSequenceNumberReceived)
            {
                subscription.LastSequenceNumberReceived = sequenceNumber;
            }
        }
    }
}
