using System.Collections.Generic;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common;
using Newtonsoft.Json;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1
{
    public class TelemetryEventV1
    {
        public int SequenceNumber { get; set; }

        public string EventCategory { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Kept as the raw string from the payload; it is not parsed into a date.
        /// </summary>
        public string DateTime { get; set; }

        public string EventDetailType { get; set; }

        /// <summary>
        /// The shape depends on EventDetailType, so it is left untyped for the caller to interpret.
        /// </summary>
        public object EventDetail { get; set; }
    }

    public class EventCapabilitiesResponseV1
    {
        public string Version { get; set; }

        /// <summary>
        /// Capability limits reported by the service. The timeout and retry ranges give the bounds
        /// that subscription requests are expected to respect.
        /// </summary>
        public int MaximumPersistedSubscriptionCount { get; set; }

        public int EventHistoryBufferDepth { get; set; }

        public List<string> SupportedEventResources { get; set; }

        public List<string> SupportedEventProtocols { get; set; }

        public List<string> SupportedEventAuthenticationMethods { get; set; }

        public RangeV1 ConnectionTimeoutRange { get; set; }

        public RangeV1 RequestTimeoutRange { get; set; }

        public RangeV1 ConsecutiveRetriesRange { get; set; }

        public RangeV1 RetryIntervalRange { get; set; }
    }

    public class EventHistoryResponseV1
    {
        public string Version { get; set; }

        public TelemetryEventV1 EventData { get; set; }
    }

    public class MultipleEventHistoryResponseV1
    {
        public string Version { get; set; }

        public List<TelemetryEventV1> EventData { get; set; }
    }

    public class RangeV1
    {
        public int Minimum { get; set; }

        public int Maximum { get; set; }
    }

    public class SubscriptionV1
    {
        public System.Guid SubscriptionId { get; set; }

        public System.Uri CallbackUri { get; set; }

        public string Token { get; set; }

        public string AuthenticationMethod { get; set; }

        public object Authentication { get; set; }

        public string EventCategory { get; set; }

        public int ConnectionTimeout { get; set; }

        public int RequestTimeout { get; set; }

        public int MaximumConsecutiveRetries { get; set; }

        public int RetryInterval { get; set; }

        public List<Link> Links { get; set; }
    }

    public class SubscriptionRequestV1
    {
        public string Version { get; set; }

        public System.Uri CallbackUri { get; set; }

        public string Token { get; set; }

        public string AuthenticationMethod { get; set; }

        /// <summary>
        /// Authentication settings given as string pairs; the matching SubscriptionV1 property is
        /// an untyped object.
        /// </summary>
        public Dictionary<string, string> Authentication { get; set; }

        public int ConnectionTimeout { get; set; }

        public int RequestTimeout { get; set; }

        public int MaximumConsecutiveRetries { get; set; }

        public int RetryInterval { get; set; }
    }

    public class SubscriptionResponseV1
    {
        public string Version { get; set; }

        public SubscriptionV1 Subscription { get; set; }
    }

    public class SubscriptionsResponseV1
    {
        public string Version { get; set; }

        public List<SubscriptionV1> Subscriptions { get; set; }

        public List<Link> Links { get; set; }
    }

    public class TelemetryApplicationErrorV1
    {
        public string Version { get; set; }

        public int ApplicationErrorCode { get; set; }

        public string Message { get; set; }
    }

    public class TelemetryResponseErrorPayloadV1
    {
        public string Version { get; set; }

        /// <summary>
        /// A raw integer that TelemetryResponse maps onto HttpStatusCode only when it names a
        /// defined value.
        /// </summary>
        public int HttpStatusCode { get; set; }

        public List<TelemetryApplicationErrorV1> Errors { get; set; }
    }

    public class Link
    {
        /// <summary>
        /// The explicit names bind the lowercase href and rel keys of link objects in the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "href")]
        public string Href { get; set; }

        [JsonProperty(PropertyName = "rel")]
        public string Relation { get; set; }
    }
}
