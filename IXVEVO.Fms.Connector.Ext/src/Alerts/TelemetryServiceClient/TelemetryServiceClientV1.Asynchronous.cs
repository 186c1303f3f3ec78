using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.HttpClient;
using IXVEVO.Fms.Common.HttpClient.Clients;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Client for version 1 of the telemetry service API. Every call builds its target from the
    /// base address given at construction, and every HTTP result is wrapped in a TelemetryResponse
    /// rather than thrown.
    /// </summary>
    public class TelemetryServiceClientV1 : ITelemetryServiceClientV1
    {
        private readonly Uri baseAddress;
        private readonly IHttpClient httpClient;
        private readonly ITelemetryUriHelper uriHelper;

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(TelemetryServiceClientV1));

        /// <summary>
        /// All three dependencies are required; a null argument is rejected before any field is
        /// set.
        /// </summary>
        public TelemetryServiceClientV1(
            IHttpClient httpClient,
            ITelemetryUriHelper uriHelper,
            Uri baseAddress)
        {
            Guard.ArgumentNotNull(httpClient, "httpClient");
            Guard.ArgumentNotNull(uriHelper, "uriHelper");
            Guard.ArgumentNotNull(baseAddress, "baseAddress");

            this.httpClient = httpClient;
            this.uriHelper = uriHelper;
            this.baseAddress = baseAddress;
        }

        public async Task<TelemetryResponse<EventCapabilitiesResponseV1>> GetEventCapabilitiesAsync(
            CancellationToken cancellationToken)
        {
            var destination = new Destination(this.baseAddress, this.uriHelper.GetCapabilitiesUri(this.baseAddress));
            var response =
                await
                    this.httpClient.GetAsync<EventCapabilitiesResponseV1>(
                        destination,
                        cancellationToken);
            Tracer.DebugMsg("Eventcapabilities API call execution complete");
            return new TelemetryResponse<EventCapabilitiesResponseV1>(response);
        }

        /// <summary>
        /// A sequenceStart or sequenceEnd of -1 is the default and is passed to the URI helper
        /// unchanged, so how an open bound is expressed in the query is decided there.
        /// </summary>
        public async Task<TelemetryResponse<MultipleEventHistoryResponseV1>> GetEventHistoryByResourceAsync(
            string eventCategory,
            CancellationToken cancellationToken,
            int sequenceStart = -1,
            int sequenceEnd = -1)
        {
            Guard.ArgumentNotNull(eventCategory, "eventCategory");

            var destination =
                new Destination(
                    this.baseAddress,
                    this.uriHelper.GetEventHistoryUri(this.baseAddress, eventCategory, sequenceStart, sequenceEnd));
            var result =
                await
                    this.httpClient.GetAsync<MultipleEventHistoryResponseV1>(
                        destination,
                        cancellationToken);
            Tracer.DebugMsg("Eventhistory API call execution complete");
            return new TelemetryResponse<MultipleEventHistoryResponseV1>(result);
        }

        /// <summary>
        /// Requests run one at a time in the set's order, each awaited before the next starts. The
        /// result has one entry per sequence number, keyed by that number, and an empty set returns
        /// an empty dictionary without any HTTP call.
        /// </summary>
        public async Task
            <IReadOnlyDictionary<int, TelemetryResponse<EventHistoryResponseV1>>> GetSpecificEventHistoryByResourceAsync(
                string eventCategory,
                HashSet<int> sequenceNumbers,
                CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(eventCategory, "eventCategory");
            Guard.ArgumentNotNull(sequenceNumbers, "sequenceNumbers");

            var response = new Dictionary<int, TelemetryResponse<EventHistoryResponseV1>>();

            // Because the input is a HashSet, keys never repeat, so Add below cannot throw for a
            // duplicate key.
            foreach (var sequenceNumber in sequenceNumbers)
            {
                var destination =
                    new Destination(
                        this.baseAddress,
                        this.uriHelper.GetEventHistoryBySequenceNumberUri(
                            this.baseAddress,
                            eventCategory,
                            sequenceNumber.ToString(CultureInfo.InvariantCulture)));
                var result =
                    await
                        this.httpClient.GetAsync<EventHistoryResponseV1>(
                            destination,
                            cancellationToken);
                response.Add(sequenceNumber, new TelemetryResponse<EventHistoryResponseV1>(result));
            }
            Tracer.DebugMsg("Eventhistory API call execution complete");
            return response;
        }

        public async Task<TelemetryResponse<SubscriptionsResponseV1>> GetAllSubscriptionsAsync(
            CancellationToken cancellationToken)
        {
            var destination = new Destination(this.baseAddress, this.uriHelper.GetSubscriptionsUri(this.baseAddress));
            var result =
                await
                    this.httpClient.GetAsync<SubscriptionsResponseV1>(
                        destination,
                        cancellationToken);
            Tracer.DebugMsg("Subscriptions API call execution complete");
            return new TelemetryResponse<SubscriptionsResponseV1>(result);
        }

        /// <summary>
        /// One GET per category, run in sequence. Each category maps to its own response, so one
        /// failed category does not hide the results of the others.
        /// </summary>
        public async Task
            <IReadOnlyDictionary<string, TelemetryResponse<SubscriptionsResponseV1>>>
            GetSubscriptionsForResourcesAsync(
                HashSet<string> categories,
                CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(categories, "categories");

            var response = new Dictionary<string, TelemetryResponse<SubscriptionsResponseV1>>();

            foreach (var resource in categories)
            {
                var destination =
                    new Destination(
                        this.baseAddress,
                        this.uriHelper.GetSubscriptionsForSpecificResourceUri(this.baseAddress, resource));
                var result =
                    await
                        this.httpClient.GetAsync<SubscriptionsResponseV1>(
                            destination,
                            cancellationToken);
                response.Add(resource, new TelemetryResponse<SubscriptionsResponseV1>(result));
            }
            Tracer.DebugMsg("Subscriptions API call execution complete");
            return response;
        }

        /// <summary>
        /// The event category is not part of the URI here: each subscription is addressed by its id
        /// alone.
        /// </summary>
        public async Task
            <IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>>
            GetSpecificSubscriptionForResourceAsync(
                HashSet<string> subscriptionIds,
                CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(subscriptionIds, "subscriptionIds");

            var response = new Dictionary<string, TelemetryResponse<SubscriptionResponseV1>>();

            foreach (var subscriptionId in subscriptionIds)
            {
                var destination =
                    new Destination(
                        this.baseAddress,
                        this.uriHelper.GetSubscriptionForSpecificSubscriptionIdUri(this.baseAddress, subscriptionId));
                var result =
                    await
                        this.httpClient.GetAsync<SubscriptionResponseV1>(
                            destination,
                            cancellationToken);
                response.Add(subscriptionId, new TelemetryResponse<SubscriptionResponseV1>(result));
            }
            Tracer.DebugMsg("Subscriptions API call execution complete");
            return response;
        }

        /// <summary>
        /// The same request body is posted once for each category, creating one subscription per
        /// category. A failure part way through leaves the earlier subscriptions in place, and
        /// their results are still returned.
        /// </summary>
        public async Task
            <IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>>
            CreateSubscriptionsForResourcesAsync(
                HashSet<string> categories,
                SubscriptionRequestV1 content,
                CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(categories, "categories");
            Guard.ArgumentNotNull(content, "content");

            var response = new Dictionary<string, TelemetryResponse<SubscriptionResponseV1>>();

            foreach (var category in categories)
            {
                var destination =
                    new Destination(
                        this.baseAddress,
                        this.uriHelper.GetSubscriptionsForSpecificResourceUri(this.baseAddress, category));
                var result =
                    await
                        this.httpClient.PostAsync<SubscriptionResponseV1>(
                            destination,
                            content,
                            cancellationToken);
                response.Add(category, new TelemetryResponse<SubscriptionResponseV1>(result));
            }
            Tracer.DebugMsg("Subscriptions API call execution complete");
            return response;
        }

        /// <summary>
        /// eventCategory is checked for null but plays no part in building the URI; each delete is
        /// addressed by subscription id alone.
        /// </summary>
        public async Task
            <IReadOnlyDictionary<string, TelemetryResponse<SubscriptionResponseV1>>>
            DeleteSpecificSubscriptionForResourceAsync(
                string eventCategory,
                HashSet<string> subscriptionIds,
                CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(eventCategory, "eventCategory");
            Guard.ArgumentNotNull(subscriptionIds, "subscriptionIds");

            var response = new Dictionary<string, TelemetryResponse<SubscriptionResponseV1>>();

            foreach (var subscriptionId in subscriptionIds)
            {
                var destination =
                    new Destination(
                        this.baseAddress,
                        this.uriHelper.GetSubscriptionForSpecificSubscriptionIdUri(this.baseAddress, subscriptionId));
                var result =
                    await
                        this.httpClient.DeleteAsync
                            <SubscriptionResponseV1>(destination, cancellationToken);
                response.Add(subscriptionId, new TelemetryResponse<SubscriptionResponseV1>(result));
            }
            Tracer.DebugMsg("Subscriptions API call execution complete");
            return response;
        }
    }
}
