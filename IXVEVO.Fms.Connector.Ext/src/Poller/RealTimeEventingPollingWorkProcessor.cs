/*
 * Reconciles the real-time event subscriptions held by a polled device with the event categories
 * named in a polling work item. It fetches the device and reads the device's current subscriptions
 * through a request narrowed to the RealTimeEventSubscription item. Subscriptions that call back
 * to a different host are deleted. Missing categories are created with a callback to the JAMc
 * address, and the kept and created subscriptions are posted to the proxy API. One DeviceRequest
 * is reused for the read, delete and create calls by swapping its ConfigItems. A status and result
 * string are gathered along the way and logged in a finally block, which also hands the last
 * device response back to the polling utility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
using IXVEVO.Fms.Connector.Ext.Persist;
using IXVEVO.Fms.Connector.Ext.RealTimeEvents;
using System.IO;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Processes the Realtime Event Subscription work type for devices that are polled.
    /// </summary>
    public class RealTimeEventingPollingWorkProcessor : IPollingWorkProcessor
    {
        /// <summary>
        /// One tracer is shared by every instance, so each log line carries the device id and
        /// polling work id so runs can be told apart.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("RealTimeEventingPollingWorkProcessor", typeof(RealTimeEventingPollingWorkProcessor));
        /// <summary>
        /// Supplies device lookup, request building, submission and the final response handling.
        /// </summary>
        private readonly IPollingWorkProcessorUtility pollingWorkProcessorUtility;
        /// <summary>
        /// Resolves the JAMc IP that both the callback URL and the keep-or-delete decision for
        /// existing subscriptions depend on.
        /// </summary>
        private readonly IDeviceAnnouncementUtility deviceUtility;
        /// <summary>
        /// Used for a single call: posting the subscription details to the proxy API.
        /// </summary>
        private readonly IFmsJsonClient fmsJsonClient;

        // FMS APIs
        private const string proxyApiUrlUpdateDeviceSubscription = "/ProxyAPI/v1/subscriptiondetails";

        // Config Item Names
        private const string RealTimeEventSubscription = "RealTimeEventSubscription";
        /// <summary>
        /// Parameter names sent with a create request; BuildSubscriptionConfigItems pairs each one
        /// with its value.
        /// </summary>
        private const string CallbackUri = "callbackUri";
        private const string EventCategory = "eventCategory";
        private const string AuthenticationMethod = "authenticationMethod";
        private const string ConnectionTimeout = "connectionTimeout";
        private const string RequestTimeout = "requestTimeout";
        private const string DeleteSubscription = "DeleteSubscription";
        /// <summary>
        /// The path segment includes "jamc/api/", which DeleteSubscriptions uses to pick out the
        /// subscriptions this code manages.
        /// </summary>
        private const string JamcCallbackUrlTemplate = "jamc/api/eventsink";
        /// <summary>
        /// Built as scheme, JAMc IP, port 12351, then the template path. DeleteSubscriptions keeps
        /// a subscription only if its host equals the JAMc IP and its URI contains ":12351", so a
        /// URL built here always passes that check.
        /// </summary>
        private const string JamcCallbackUrlFormat = "{0}://{1}:12351/{2}";
        private const string Token = "token";
        private const string MaximumConsecutiveRetries = "maximumConsecutiveRetries";
        private const string RetryInterval = "retryInterval";
        /// <summary>
        /// These values are strings because the create parameters are a string-to-string
        /// dictionary. TimeOut fills both the connection and the request timeout.
        /// </summary>
        private const string TimeOut = "200";
        private const string Retry = "4";
        /// <summary>
        /// Joined with the device id by a colon, so device 42 gets the token "JAMSubscription:42".
        /// A null id leaves only the prefix and the colon.
        /// </summary>
        private const string TokenPrefix = "JAMSubscription";
        private const string RetryIntervalPeriod = "60";
        private const string AuthenticationMethodType = "None"; // Flows to Direct Interaction Service to indicate no authentication type to be performed for Heartbeats.

        public RealTimeEventingPollingWorkProcessor(
            IPollingWorkProcessorUtility pollingWorkProcessorUtility,
            IDeviceAnnouncementUtility deviceUtility,
            IFmsJsonClient fmsJsonClient)
        {
            // The three dependencies are checked with Guard before being stored. No other state is
            // set up.
            Guard.ArgumentNotNull(pollingWorkProcessorUtility, "pollingWorkProcessorUtility");
            Guard.ArgumentNotNull(deviceUtility, "deviceUtility");
            Guard.ArgumentNotNull(fmsJsonClient, "fmsJsonClient");
            
            this.pollingWorkProcessorUtility = pollingWorkProcessorUtility;
            this.deviceUtility = deviceUtility;
            this.fmsJsonClient = fmsJsonClient;
        }

        /// <summary>
        /// Its steps run in a fixed order: fetch the device, read its subscriptions, delete the
        /// stale ones, then create the missing ones and post the details. The order matters because
        /// deletion and creation both rely on the lists that DeleteSubscriptions fills from the
        /// read.
        /// </summary>
        public virtual async Task ProcessPollingWorkAsync(OverdueDevicePollingWork overdueWork, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(overdueWork, "item");

            Tracer.InfoMsg("Process polling workitem device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);

            // Starts as the retrieval stage. A null result makes the final log line fall back to
            // the device response's own result.
            var status = "SubscriptionRetrieval";
            string result = null;
            DSDeviceResponseResult dsDeviceResponseResult = await this.pollingWorkProcessorUtility.GetDeviceAsync(overdueWork, cancelToken);

            // With no device there is nothing to report. The try/finally has not started yet, so
            // ProcessDeviceResponse is not called.
            if (dsDeviceResponseResult?.DSDevice == null)
            {
                return;
            }

            // A failed or cancelled fetch is answered with the internal response at once, and no
            // subscription work is done.
            if (dsDeviceResponseResult.IsFailedOrCanceledDeviceResponse())
            {
                await this.pollingWorkProcessorUtility.ProcessDeviceResponse(overdueWork, dsDeviceResponseResult.InternalDeviceResponse.Response);
                return;
            }

            DSDevice dsDevice = dsDeviceResponseResult.DSDevice;

            // ToList takes a snapshot before ConfigItems is replaced below. The deferred Where and
            // Select therefore still see the original item names, and those names are treated as
            // the event categories to reconcile.
            var otherConfigItems = overdueWork.ConfigItems.ToList().Where(x => x.Name != RealTimeEventSubscription).Select(x => x.Name);
            var realTimeEventWork = overdueWork.ConfigItems.ToList().FirstOrDefault(x => x.Name == RealTimeEventSubscription);

            // Set all ConfigItems aside from RealTimeEventSubscription to an empty list in workItem object.
            // Setting other ConfigItems to an empty list is not currently supported by IXVEVO.Fms.Common.Api.Proxy.DeviceRequest
            // A modified DeviceRequest is created below.
            overdueWork.ConfigItems = new List<ConfigItem>() { realTimeEventWork };

            // Because the work item now holds only the subscription item, this request asks the
            // device only for its subscriptions.
            DeviceRequest deviceRequest = this.pollingWorkProcessorUtility.CreateDeviceRequest(overdueWork, dsDevice);

            // This call sits before the try, so only what follows is covered by the catch blocks
            // and the finally.
            DeviceResponse deviceResponse = await this.pollingWorkProcessorUtility.SubmitAsync(deviceRequest, dsDevice, overdueWork.CorrelationData, cancelToken);
            try
            {
                var configSubscription = deviceResponse?.ConfigItems?.FirstOrDefault(x => x.Name == RealTimeEventSubscription);
                // The result is compared without regard to case, so "success" and "Success" both
                // pass.
                if (configSubscription == null || !string.Equals(configSubscription.State.Result, DeviceItemResult.Success.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    Tracer.WarningMsg("Error retrieving Subscriptions. Result={2} Reason={3} for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId, configSubscription?.State?.Result, configSubscription?.State?.Reason);
                    // The device's reason becomes the status. A "NotSupported" reason counts as
                    // Success, so a device that has no subscription support is not reported as
                    // failed.
                    status = configSubscription?.State.Reason ?? "SubscriptionRetrievalFailed";
                    result = string.Equals(status, "NotSupported", StringComparison.OrdinalIgnoreCase) ? DeviceItemResult.Success.ToString() : DeviceItemResult.Failed.ToString();
                    return;
                }

                // The status is set but result stays null, so the final log shows the device
                // response's own result.
                if (configSubscription.Value == null)
                {
                    Tracer.WarningMsg("Subscription value is nullfor device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                    status = "NullSubscriptions";
                    return;
                }

                // A value that starts with "<" is markup rather than JSON, so it is rejected as
                // Failed before deserialization is tried.
                if (configSubscription.Value?.ToString().StartsWith("<") == true)
                {
                    Tracer.WarningMsg("Subscription value is invalidfor device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                    status = "InvalidSubscriptionValue";
                    result = DeviceItemResult.Failed.ToString();
                    return;
                }

                // Parse Subscriptions from the response to cache device subscriptions.
                DeviceSubscription deviceSubscriptions = JsonConvert.DeserializeObject<DeviceSubscription>(configSubscription.Value?.ToString());
                // Both lists start empty and are filled by DeleteSubscriptions. The first gets
                // categories that still need subscribing, the second gets subscriptions to keep.
                var categoriesToAdd = new List<string>();
                var subscriptionsOnDevice = new List<Subscription>();

                string jamcIP = string.Empty;
                // With no IP string the JAMc IP is looked up by host name. Otherwise
                // IPAddress.Parse is used, and a malformed address throws FormatException, which
                // the general catch turns into Failed.
                if (dsDevice.Addressing.IPAddress == null)
                {
                    jamcIP = this.deviceUtility.GetJamcIPBasedOnDeviceHostname(dsDevice.Addressing.HostName);
                }
                else
                {
                    jamcIP = this.deviceUtility.GetJamcIP(IPAddress.Parse(dsDevice.Addressing.IPAddress)).Result;
                }

                // An empty JAMc IP skips all reconciliation. The status stays
                // "SubscriptionRetrieval" and the result stays null.
                if (!string.IsNullOrWhiteSpace(jamcIP))
                {
                    var protocol = GetProtocol();
                    var callBackUrl = string.Format(JamcCallbackUrlFormat, protocol, jamcIP, JamcCallbackUrlTemplate);

                    // Must run before the delete and create steps, because it fills
                    // categoriesToAdd and subscriptionsOnDevice as side effects.
                    var deleteFromDeviceAndCache = DeleteSubscriptions(deviceSubscriptions, otherConfigItems.ToList(), jamcIP, subscriptionsOnDevice, categoriesToAdd);

                    if (deleteFromDeviceAndCache.Count > 0)
                    {
                        // The request now carries only one DeleteSubscription item listing the
                        // subscription ids. Its response becomes the one reported in the finally
                        // unless a create call replaces it.
                        deviceRequest.ConfigItems = new List<ConfigItem>() { BuildDeleteConfigItems(deleteFromDeviceAndCache.Select(x => x.SubscriptionId.ToString())) };
                        var deleteResponse = await this.pollingWorkProcessorUtility.SubmitAsync(deviceRequest, dsDevice, overdueWork.CorrelationData, cancelToken);
                        deviceResponse = deleteResponse;

                        // The delete outcome is only logged. Creation still goes ahead when the
                        // delete fails.
                        this.TraceResponse(deleteResponse, dsDevice);
                    }
                    else
                    {
                        Tracer.InfoMsg("No subscriptions to delete for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                    }

                    if (categoriesToAdd.Count > 0)
                    {
                        // All missing categories go out in one config item rather than one item
                        // per category.
                        deviceRequest.ConfigItems = BuildSubscriptionConfigItems(categoriesToAdd, callBackUrl, dsDevice.DeviceIdentity.DeviceId);
                        var createsubscriptionResponse = await this.pollingWorkProcessorUtility.SubmitAsync(deviceRequest, dsDevice, overdueWork.CorrelationData, cancelToken);
                        deviceResponse = createsubscriptionResponse;
                        // Created subscriptions are read only when the whole create response
                        // succeeded. Otherwise only the kept subscriptions reach the cache.
                        if (string.Equals(createsubscriptionResponse.State.Result, DeviceItemResult.Success.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            // Add new Subscriptions to Device Subscription Cache object.
                            foreach (ConfigItemResponse item in createsubscriptionResponse.ConfigItems)
                            {
                                try
                                {
                                    // Each value is expected to map a category to the device's
                                    // JSON answer for it. A value that is not such a dictionary
                                    // ends in the catch below and is only logged.
                                    Dictionary<string, string> createdSubscriptions = item.Value as Dictionary<string, string>;
                                    foreach (KeyValuePair<string, string> createdSubscription in createdSubscriptions)
                                    {
                                        CheckSubscription(createdSubscription, subscriptionsOnDevice, dsDevice);
                                    }
                                }
                                catch (Exception)
                                {
                                    Tracer.ErrorMsg("Error reading ConfigItem Value=" + item.Value + " for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                                }
                            }
                        }

                        // Create Device Subscription cache object.
                        var deviceSubscriptionDetails = BuildDeviceSubscriptionDetails(dsDevice.DeviceIdentity.DeviceId, subscriptionsOnDevice);
                        // Null means no subscriptions were kept or created, which leads to the
                        // "NoSubscriptions" branch.
                        if (deviceSubscriptionDetails != null)
                        {
                            try
                            {
                                SubscriptionDetailsRequest request = new SubscriptionDetailsRequest();
                                foreach (SubscriptionDetails subscriptionDetail in deviceSubscriptionDetails)
                                {
                                    request.SubscriptionDetails.Add(subscriptionDetail);
                                }

                                // Send Device Subscription cache to Device Result Processor.
                                result = DeviceItemResult.Success.ToString();
                                // Result and status are set before the post. An exception from
                                // PostAsync is therefore only traced, and the work still reports
                                // SuccessfullySubscribed.
                                status = "SuccessfullySubscribed";
                                await this.fmsJsonClient.PostAsync<SubscriptionDetailsRequest, HttpResponseMessage>(proxyApiUrlUpdateDeviceSubscription, request);
                                Tracer.InfoMsg("Successfully Posted Subscriptions to JAM Response for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                            }
                            catch (Exception e)
                            {
                                Tracer.ErrorMsg("Exception in RealTimeWork Polling processor while posting the subscriptions to JAM", e);
                            }
                        }
                        else
                        {
                            // Reached when creation yielded nothing and no matching subscriptions
                            // existed to keep.
                            status = "NoSubscriptions";
                            result = DeviceItemResult.Success.ToString();
                            Tracer.InfoMsg("No Subscriptions to Post to JAM for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                        }
                    }
                    else
                    {
                        // Every category already had a subscription pointing at this JAMc, though
                        // stale ones may still have been deleted above.
                        status = "SubscriptionsAlreadyPresent";
                        result = DeviceItemResult.Success.ToString();
                        Tracer.InfoMsg("JAMc already Subscribed for device={0} devicePollingWorkId={1}", null, overdueWork.DeviceId, overdueWork.DevicePollingWorkId);
                    }
                }
            }
            catch (JsonReaderException e)
            {
                // Raised by the deserialization of the subscription value. The exception message
                // becomes the reported status.
                Tracer.ErrorMsg("JsonReaderException while reading subscriptions from device", e);
                status = e.Message;
                result = DeviceItemResult.Failed.ToString();
            }
            catch (JsonSerializationException e)
            {
                // Raised when the JSON is well formed but does not fit DeviceSubscription.
                Tracer.ErrorMsg("JsonSerializationException while reading subscriptions from device", e);
                status = e.Message;
                result = DeviceItemResult.Failed.ToString();
            }
            catch (Exception e)
            {
                // Covers all other failures after the first submit, such as IPAddress.Parse errors
                // or a null create response.
                Tracer.ErrorMsg("Exception while reading subscriptions from device", e);
                status = e.Message;
                result = DeviceItemResult.Failed.ToString();
            }
            finally
            {
                // When no outcome was set, the logged result falls back to the last device
                // response.
                Tracer.InfoMsg("et=RTE1, Subscription Reconcilation, status=" + status + ", result=" + (result ?? deviceResponse?.State?.Result) + " for device=" + dsDevice.DeviceIdentity.DeviceId);

                // Runs on every path past the device fetch, including the returns above and caught
                // exceptions, so the work item is always answered with the last device response.
                await this.pollingWorkProcessorUtility.ProcessDeviceResponse(overdueWork, deviceResponse);
            }
        }

        /// <summary>
        /// Returns https unless a "Local.txt" file exists in the dynamic config directory, in which
        /// case the callback URL uses http.
        /// </summary>
        private static string GetProtocol()
        {
            var status = File.Exists(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"));
            if (!status)
            {
                return Uri.UriSchemeHttps;
            }
            else
            {
                return Uri.UriSchemeHttp;
            }
        }

        /// <summary>
        /// Logs the delete outcome and changes nothing. CheckDeviceResponse decides which message
        /// is written.
        /// </summary>
        private void TraceResponse(DeviceResponse response, DSDevice dsDevice)
        {
            // The delete may timeout, so continue in Limbo
            if (this.deviceUtility.CheckDeviceResponse(response))
            {
                Tracer.InfoMsg("Subscriptions sucessfully deleted for device={0} ", null, dsDevice.DeviceIdentity.DeviceId);
            }
            else
            {
                Tracer.WarningMsg("Error while creating subscription status=" + response.State.Reason + " for device=" + dsDevice.DeviceIdentity.DeviceId);
            }
        }

        /// <summary>
        /// Parses one category's create answer. It records the subscription only when the answer
        /// contains one. JSON errors are logged with the raw value, and any other exception reaches
        /// the caller's per-item catch. The category key is used only in log text.
        /// </summary>
        private static void CheckSubscription(KeyValuePair<string, string> createdSubscription, List<Subscription> subscriptionsOnDevice, DSDevice dsDevice)
        {
            string category = createdSubscription.Key;
            try
            {
                CreatedSubscription subscription = JsonConvert.DeserializeObject<CreatedSubscription>(createdSubscription.Value);
                if (subscription.Subscription != null)
                {
                    subscriptionsOnDevice.Add(subscription.Subscription);
                    Tracer.InfoMsg("Created Subscription Successfully for Event Category " + category + " for device=" + dsDevice.DeviceIdentity.DeviceId);
                }
            }
            catch (JsonReaderException)
            {
                Tracer.ErrorMsg("Error while creating subscription for Event Category =" + category + " Reason = " + createdSubscription.Value + " for device=" + dsDevice.DeviceIdentity.DeviceId);
            }
            catch (JsonSerializationException)
            {
                Tracer.ErrorMsg("Error while creating subscription for Event Category =" + category + " Reason = " + createdSubscription.Value + " for device=" + dsDevice.DeviceIdentity.DeviceId);
            }
        }

        /// <summary>
        /// Splits the device's subscriptions by category. For example, with categories A and B, a
        /// device holding A at jamcIP:12351, A at another host, and nothing for B: the first A is
        /// kept, B is queued for subscribing, and the list returned is the other-host A, which gets
        /// deleted.
        /// </summary>
        private static List<Subscription> DeleteSubscriptions(DeviceSubscription deviceSubscriptions, List<string> categories, string jamcIP, List<Subscription> subscriptionsOnDevice, List<string> categoriesToBeSubscribed)
        {
            // Only callbacks containing "jamc/api/" are considered, so other subscriptions are
            // never deleted. A null DeviceSubscription yields null here and sends every category
            // to be subscribed.
            var deviceJamcSubscriptions = deviceSubscriptions?.Subscriptions?.Where(x => x.CallbackUri.ToString().Contains("jamc/api/"));

            var deleteFromDeviceAndCache = new List<Subscription>();
            foreach (var category in categories)
            {
                var deviceSubscriptionsInCategory = deviceJamcSubscriptions?.Where(x => x.EventCategory == category);
                if (deviceSubscriptionsInCategory != null && deviceSubscriptionsInCategory.Any())
                {
                    // Splits each category on whether the host matches the JAMc IP exactly and the
                    // URI contains ":12351". Matching subscriptions are kept and the rest are
                    // deleted. A category with no match still gets a new subscription.
                    var subscriptions = deviceSubscriptionsInCategory.GroupBy(x => x.CallbackUri.Host == jamcIP && x.CallbackUri.ToString().Contains(":12351")).ToDictionary(x => x.Key, x => x.ToList());
                    if (subscriptions.ContainsKey(true))
                    {
                        subscriptionsOnDevice.AddRange(subscriptions[true]);
                    }
                    else
                    {
                        categoriesToBeSubscribed.Add(category);
                    }

                    if (subscriptions.ContainsKey(false))
                    {
                        deleteFromDeviceAndCache.AddRange(subscriptions[false]);
                    }
                }
                else
                {
                    categoriesToBeSubscribed.Add(category);
                }
            }

            return deleteFromDeviceAndCache;
        }

        /// <summary>
        /// Maps each subscription to a cache entry of category, id and device id. Null is returned
        /// for an empty list so the caller can tell that nothing needs posting.
        /// </summary>
        private static IEnumerable<SubscriptionDetails> BuildDeviceSubscriptionDetails(long? deviceId, List<Subscription> deviceCacheSubscriptions)
        {
            if (deviceCacheSubscriptions == null || !deviceCacheSubscriptions.Any())
            {
                return null;
            }

            return deviceCacheSubscriptions.Select(x => new SubscriptionDetails { CategoryName = x.EventCategory, SubscriptionGuid = x.SubscriptionId, DeviceId = deviceId }).ToList();
        }

        /// <summary>
        /// All categories travel in one parameter as a JSON array, such as ["A","B"]. The item's
        /// Value is empty because the parameters carry the data.
        /// </summary>
        private static IEnumerable<ConfigItem> BuildSubscriptionConfigItems(List<string> categoriesToAdd, string callBackUrl, long? deviceId)
        {
            var configItemsToSend = new ConfigItem
            {
                Name = RealTimeEventSubscription,
                Operation = DeviceItemOperation.Replace,
                Value = string.Empty
            };

            var parametersSubs = new Dictionary<string, string>
                    {
                       {CallbackUri, callBackUrl},
                       {EventCategory, JsonConvert.SerializeObject(categoriesToAdd)},
                       {AuthenticationMethod, AuthenticationMethodType},
                       {Token, TokenPrefix + ":" + deviceId},
                       {ConnectionTimeout, TimeOut},
                       {RequestTimeout, TimeOut},
                       {MaximumConsecutiveRetries, Retry},
                       {RetryInterval, RetryIntervalPeriod}
                    };
            configItemsToSend.AddParameters(parametersSubs);

            return new List<ConfigItem>() { configItemsToSend };
        }

        /// <summary>
        /// The ids are serialized as a JSON string array in the item's Value.
        /// </summary>
        private static ConfigItem BuildDeleteConfigItems(IEnumerable<string> deleteFromDeviceAndCache)
        {
            return new ConfigItem
            {
                Name = DeleteSubscription,
                Operation = DeviceItemOperation.Replace,
                Value = JsonConvert.SerializeObject(deleteFromDeviceAndCache)
            };
        }

        /// <summary>
        /// This processor accepts only work type 19.
        /// </summary>
        public bool CanHandle(long workType)
        {
            return workType == 19;
        }
    }
}
