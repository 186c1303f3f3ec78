using System;
using System.Globalization;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Class to assist in the construction of the URL for calls to the
    /// Telmetry Service.
    /// </summary>
    public class TelemetryUriHelper : ITelemetryUriHelper
    {
        /// <summary>
        /// Default separator character used in URI construction.
        /// </summary>
        private const string Separator = @"/";

        /// <summary>
        /// Gets or sets the event resource.
        /// </summary>
        public string Events { get; set; } = @"events";

        /// <summary>
        /// Gets or sets the event history resource.
        /// </summary>
        public string EventHistory { get; set; } = @"eventhistory";

        /// <summary>
        /// Gets or sets the sequence number range query parameter.
        /// </summary>
        public string SequenceNumberRange { get; set; } = @"?sequenceNumberRange=";

        /// <summary>
        /// Gets or sets the event capabilities resource.
        /// </summary>
        public string EventCapabilities { get; set; } = @"eventCapabilities";

        /// <summary>
        /// Gets or sets the subscriptions resource.
        /// </summary>
        public string Subscriptions { get; set; } = @"subscriptions";

        /// <summary>
        /// Gets or sets the subscriptions per category resource.
        /// </summary>
        public string SubscriptionsByCategory { get; set; } = @"subscriptions?eventCategory={0}";

        /// <summary>
        /// Construct the URI to get an event history information.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <param name="sequenceStart">Optional integer value of the starting event sequence number.</param>
        /// <param name="sequenceEnd">Optional integer value of the ending event sequence number.</param>
        /// <returns>A URI.</returns>
        public Uri GetEventHistoryUri(Uri baseAddressUri, string eventCategory, int sequenceStart, int sequenceEnd)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");
            Guard.ArgumentNotNull(eventCategory, "eventCategory");

            // Page size used when no end, or an end lower than the start, is given.
            int sequenceCountMax = 100;
            // Produces "events/{category}". A category that contains "/" adds extra path segments.
            string relativeUri = string.Join(Separator, Events, eventCategory);

            // A start of 0 or less requests the first page, 1-100.
            if (sequenceStart > 0)
            {
                if (sequenceEnd > sequenceStart)
                {
                    // For example, start 5 and end 20 give "?sequenceNumberRange=5-20".
                    relativeUri = string.Concat(relativeUri, SequenceNumberRange, sequenceStart, @"-", sequenceEnd);
                }
                else if (sequenceStart == sequenceEnd)
                {
                    relativeUri = string.Concat(relativeUri, SequenceNumberRange, sequenceStart, @"-", sequenceStart);
                }
                else
                {
                    // When the end is lower than the start, the range is start to start+100. For
                    // example, start 50 and end 10 give "50-150".
                    relativeUri = string.Concat(relativeUri, SequenceNumberRange, sequenceStart, @"-", sequenceStart + sequenceCountMax);
                }
            }
            else
            {
                relativeUri = string.Concat(relativeUri, SequenceNumberRange, 1, @"-", sequenceCountMax);
            }

            // The relative path keeps the last segment of the base address only if that address
            // ends with "/". Otherwise the last segment is replaced.
            return CombineUri(baseAddressUri, relativeUri);
        }

        /// <summary>
        /// Construct the URI to get an event history information based on a sequence number
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <param name="sequenceNumber">A String sequence number.</param>
        /// <returns>A URI</returns>
        public Uri GetEventHistoryBySequenceNumberUri(Uri baseAddressUri, string eventCategory, string sequenceNumber)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");
            Guard.ArgumentNotNull(eventCategory, "eventCategory");
            Guard.ArgumentNotNull(sequenceNumber, "sequenceNumber");

            return CombineUri(baseAddressUri, string.Join(Separator, Events, eventCategory, sequenceNumber));
        }

        /// <summary>
        /// Construct the URI to get the telemetry service event capability data.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <returns>The URI for the telemetry service capability request.</returns>
        public Uri GetCapabilitiesUri(Uri baseAddressUri)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");

            return CombineUri(baseAddressUri, this.EventCapabilities);
        }

        /// <summary>
        /// Construct the URI to get the telemetry service subscriptions.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <returns>The URI to get the subscriptions.</returns>
        public Uri GetSubscriptionsUri(Uri baseAddressUri)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");

            return CombineUri(baseAddressUri, this.Subscriptions);
        }

        /// <summary>
        /// Construct the URI to get the telemetry service subscription for the event category.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="eventCategory">Required event category parameter.</param>
        /// <returns>The URI to create, update, or delete a subscription.</returns>
        public Uri GetSubscriptionsForSpecificResourceUri(Uri baseAddressUri, string eventCategory)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");
            Guard.ArgumentNotNull(eventCategory, "eventCategory");

            // The category is inserted unescaped into the query string.
            return CombineUri(baseAddressUri, string.Format(CultureInfo.InvariantCulture, this.SubscriptionsByCategory, eventCategory));
        }

        /// <summary>
        /// Construct the URI to get the telemetry service subscription.
        /// </summary>
        /// <param name="baseAddressUri">The full URI for the telemetry service on the device.</param>
        /// <param name="subscriptionId">Required subscription Id.</param>
        /// <returns>The URI to create, update, or delete a subscription.</returns>
        public Uri GetSubscriptionForSpecificSubscriptionIdUri(Uri baseAddressUri, string subscriptionId)
        {
            Guard.ArgumentNotNull(baseAddressUri, "baseAddressUri");
            Guard.ArgumentNotNull(subscriptionId, "subscriptionId");

            return CombineUri(baseAddressUri, string.Join(Separator, Subscriptions, subscriptionId));
        }

        /// <summary>
        /// Concatenates the given URIs into a new one.
        /// </summary>
        /// <param name="baseUri">An <see cref="System.Uri"/> that is the base URI to be combined.</param>
        /// <param name="relativeOrAbsoluteUri">A <see cref="System.String"/> that is the relative URI to be combined.</param>
        /// <returns>A combined <see cref="System.Uri"/> instance.</returns>
        private static Uri CombineUri(Uri baseUri, string relativeOrAbsoluteUri)
        {
            // Follows the standard rules for resolving a relative URI: an absolute second argument
            // replaces the base address entirely.
            return new Uri(baseUri, relativeOrAbsoluteUri);
        }
    }
}
