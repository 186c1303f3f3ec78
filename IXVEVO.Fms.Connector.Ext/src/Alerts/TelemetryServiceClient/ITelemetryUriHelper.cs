using System;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Interface used to construct needed URIs for calls to a Telemetry Service.
    /// </summary>
    public interface ITelemetryUriHelper
    {
        /// <summary>
        /// Gets or sets the event resource
        /// </summary>
        string Events { get; set; }

        /// <summary>
        /// Gets or sets the event history resource
        /// </summary>
        string EventHistory { get; set; }

        /// <summary>
        /// Gets or sets the sequence number range query parameter.
        /// </summary>
        string SequenceNumberRange { get; set; }

        /// <summary>
        /// Gets or sets the event capabilities resource
        /// </summary>
        string EventCapabilities { get; set; }

        /// <summary>
        /// Gets or sets the subscriptions resource
        /// </summary>
        string Subscriptions { get; set; }

        /// <summary>
        /// Gets or sets the subscriptions per category resource
        /// </summary>
        string SubscriptionsByCategory { get; set; }

        /// <summary>
        /// Construct the URI to get an event history information.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <param name="sequenceStart">Optional integer value of the starting event sequence number.</param>
        /// <param name="sequenceEnd">Optional integer value of the ending event sequence number.</param>
        /// <returns>A URI.</returns>
        Uri GetEventHistoryUri(Uri baseAddressUri, string eventCategory, int sequenceStart, int sequenceEnd);

        /// <summary>
        /// Construct the URI to get an event history information based on a sequence number.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <param name="sequenceNumber">A string sequence number.</param>
        /// <returns>A URI.</returns>
        Uri GetEventHistoryBySequenceNumberUri(Uri baseAddressUri, string eventCategory, string sequenceNumber);

        /// <summary>
        /// Construct the URI to get the telemetry service event capability data.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <returns>The URI for the telemetry service capability request.</returns>
        Uri GetCapabilitiesUri(Uri baseAddressUri);

        /// <summary>
        /// Construct the URI to get the telemetry service subscriptions.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <returns>The URI to get the subscriptions.</returns>
        Uri GetSubscriptionsUri(Uri baseAddressUri);

        /// <summary>
        /// Construct the URI to get the telemetry service subscription for the event category.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <returns>The URI to create, update, or delete a subscription.</returns>
        Uri GetSubscriptionsForSpecificResourceUri(Uri baseAddressUri, string eventCategory);

        /// <summary>
        /// Construct the URI to get the telemetry service subscription.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="subscriptionId">Required subscription Id.</param>
        /// <returns>The URI to create, update, or delete a subscription.</returns>
        Uri GetSubscriptionForSpecificSubscriptionIdUri(Uri baseAddressUri, string subscriptionId);
    }
}
