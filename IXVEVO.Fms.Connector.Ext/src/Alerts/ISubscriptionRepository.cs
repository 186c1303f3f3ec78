using IXVEVO.Fms.Common.Diagnostic;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Connector.Ext.Alerts
{
    /// <summary>
    /// An abstraction for persisting client subscriptions.
    /// </summary>
    public interface ISubscriptionRepository
    {
        /// <summary>
        /// Gets or sets the authentication token for azure webpubsub endpoint
        /// </summary>
        string AuthenticationToken { get; set; }

        /// <summary>
        /// Gets subscription by id.
        /// </summary>
        /// <param name="subscriptionId">subscription id.</param>
        /// <returns>subscription info instance.</returns>
        SubscriptionInfo GetSubscription(string subscriptionId);

        /// <summary>
        ///  Add SequenceNumber to subscription
        /// </summary>
        /// <param name="subscriptionId">subscription id.</param>
        /// <param name="sequenceNumber">sequence number.</param>
        void AddSequenceNumbers(string subscriptionId, int sequenceNumber);
    }
}
