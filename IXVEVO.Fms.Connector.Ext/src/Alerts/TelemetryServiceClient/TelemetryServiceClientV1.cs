using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.HttpClient.Clients;
using Newtonsoft.Json;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Telemetry service client for version one of the device service interface.
    /// </summary>
    public class TelemetryServiceClientV1 : ITelemetryServiceClientV1, IDisposable
    {
        /// <summary>
        /// Http client.
        /// </summary>
        private readonly IHttpClient telemetryClient;

        /// <summary>
        /// The url construction helper for the Telemetry Service.
        /// </summary>
        private readonly ITelemetryUriHelper uriHelper;

        /// <summary>
        /// Device Telemetry service url for this client.
        /// </summary>
        private readonly Uri baseAddress;

        /// <summary>
        /// Flag to determine if the dispose method has been called.
        /// </summary>
        private bool isDisposed { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryServiceClientV1" /> class.
        /// </summary>
        /// <param name="httpClient">Http client</param>
        /// <param name="uriHelper">The url construction helper for the Telemetry Service.</param>
        /// <param name="baseAddress">Device Telemetry service url</param>
        public TelemetryServiceClientV1(IHttpClient httpClient, ITelemetryUriHelper uriHelper, Uri baseAddress)
        {
            Guard.ArgumentNotNull(httpClient, "httpClient");
            Guard.ArgumentNotNull(uriHelper, "uriHelper");
            Guard.ArgumentNotNull(baseAddress, "baseAddress");

            this.uriHelper = uriHelper;
            this.telemetryClient = httpClient;
            this.baseAddress = baseAddress;
            
            // Changes the BaseAddress of the http client that was passed in, which the factory
            // shares across all clients.
            this.telemetryClient.BaseAddress = baseAddress;
        }
        /// <summary>
        /// Perform a get on the resource
        /// </summary>
        /// <typeparam name="T">Return type for the object we are expecting</typeparam>
        /// <param name="uri">Uri for the web get</param>
        /// <param name="certThumbprint">Thumbprint of the certificate</param>
        /// <returns>The deserialized reply.</returns>
        protected T Get<T>(Uri uri, string certThumbprint)
        {
            // Blocks until the request completes. Errors from the request come out wrapped in
            // AggregateException. An empty reply can deserialize to null.
            var reply = this.telemetryClient.GetAsync(uri, certThumbprint).Result;
            return JsonConvert.DeserializeObject<T>(reply);
        }
        
        #region ITelemetryServiceClient methods
        /// <summary>
        /// Get event History.
        /// </summary>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <param name="eventCategory">Category of events.</param>
        /// <param name="sequenceStart">Sequence of events to get starting number.</param>
        /// <param name="sequenceEnd">Sequence of events to get ending number.</param>
        /// <returns>Returned event history.</returns>
        public List<Event> GetEventHistory(string certThumbprint, string eventCategory, int sequenceStart, int sequenceEnd)
        {
            // Uses the same range rules as GetEventHistoryUri, so a start of 0 or less returns
            // events 1-100.
            return Get<List<Event>>(this.uriHelper.GetEventHistoryUri(this.baseAddress, eventCategory, sequenceStart, sequenceEnd), certThumbprint);
        }

        /// <summary>
        /// Get the URL for the Alert Asset in device
        /// </summary>
        public Uri GetAlertAssetURL(string certThumbprint)
        {
            const string Separator = @"/";
            // Builds the address from the first resource whose category contains "Alerts". The
            // match is case-sensitive and is a substring match. Returns null when no resource
            // matches.
            var result = Get<EventCapabilityResponse<AssetSpecificActionsEventCapability>>(this.uriHelper.GetCapabilitiesUri(this.baseAddress), certThumbprint);
            foreach (var resource in result.Resources)
            {
                if (resource.Category.Contains("Alerts"))
                {
                    string relativeUri = resource.Url;
                    // Removes every occurrence of "/eventHistory", matched case-sensitively, and
                    // then appends the timestamp as the last path segment.
                    Regex removeWord = new Regex("/eventHistory");
                    relativeUri = removeWord.Replace(relativeUri, "");
                    relativeUri = string.Join(Separator, relativeUri, resource.Timestamp);
                    return new Uri(this.baseAddress, relativeUri);
                }
            }

            return null;
        }

        /// <summary>
        /// Get a event history data based on a sequence number
        /// </summary>
        public Event GetEventHistoryAtSequenceNumber(string certThumbprint, Uri historyEventUrl, string sequenceNumber)
        {
            // The sequence number replaces the last path segment of historyEventUrl unless that
            // URL ends with "/".
            return Get<Event>(new Uri(historyEventUrl, sequenceNumber), certThumbprint);
        }

        /// <summary>
        /// Create a subscription for asset events on the device.
        /// </summary>
        /// <param name="eventCategory">String category of the event to be subscribed.</param>
        /// <param name="subscription">Event dispatcher where subscriptions should be saved for events in this category.</param>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <returns>Returned data from operation</returns>
        public AssetEventSubscription CreateAssetEventSubscription(string eventCategory,  AssetEventSubscription subscription,  string certThumbprint)
        {
            // The eventCategory argument is not used. The subscription is posted to the general
            // subscriptions address.
            var response = this.telemetryClient.PostAsync<AssetEventSubscription>(this.uriHelper.GetSubscriptionsUri(this.baseAddress), subscription, certThumbprint).Result;

            return response.GetContentAs<AssetEventSubscription>();
        }

        /// <summary>
        /// Delete the subscription for an event category on the device.
        /// </summary>
        /// <param name="certThumbprint">Device machine certificate thumbprint.</param>
        /// <param name="eventCategory">String category of the event to be subscribed.</param>
        /// <returns><see cref="HttpStatusCode"/>The status code for the operation</returns>
        public HttpStatusCode DeleteSubscription(string eventCategory, string certThumbprint)
        {
            // Deletes by category through the "subscriptions?eventCategory=" query. Returns the
            // HTTP status instead of throwing for non-success responses.
            var result = this.telemetryClient.DeleteAsync(this.uriHelper.GetSubscriptionsForSpecificResourceUri(this.baseAddress, eventCategory), certThumbprint).Result;
            return result.StatusCode;
        }

        /// <summary>
        /// log all subscription
        /// </summary>
        /// <returns>The subscriptions on the device.</returns>
        public List<AssetEventSubscription> GetAllSubscription()
        {
            // Sends no certificate thumbprint and writes to the console instead of the tracer.
            var result = Get<List<AssetEventSubscription>>(this.uriHelper.GetSubscriptionsUri(this.baseAddress), null);
            if (result != null && result.Count > 0)
            {
                foreach (var subscription in result)
                {
                    Console.WriteLine("Subscritpion: " + subscription.SubscriptionId);
                }
            }
            else
            {
                Console.WriteLine("No subscription in device");
            }

            return result;
        }

        #region IDisposable Implementation

        /// <summary>
        /// Releases the object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases the object.
        /// </summary>
        /// <param name="disposing"><c>true</c> if disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                // The http client is the factory's, shared by every client it makes, so it is
                // not disposed here.
                this.isDisposed = true;
            }
        }
        #endregion //IDispose Implementation
        #endregion
    }
}
