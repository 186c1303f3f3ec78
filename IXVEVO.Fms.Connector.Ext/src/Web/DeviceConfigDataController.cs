using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;
using State = IXVEVO.Fms.Common.Api.Proxy.State;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    [RoutePrefix("api/deviceConfigData")]
    public class DeviceConfigDataController : BaseInternalController
    {
        /// <summary>
        /// Marks names outside the whitelist on the way in. HideMetricsAndCredentials strips the
        /// prefix again, so callers get their own names back.
        /// </summary>
        internal const string NonWhitelistPrefix = "UnknownConfigItemName:";

        /// <summary>
        /// Matched case-insensitively by IsInWhitelist.
        /// </summary>
        internal static IEnumerable<string> Whitelist = new string[]
        {
            "VerifyAdmin",
            "VerifySnmpV1V2Read",
            "VerifySnmpV1V2ReadWrite",
            "VerifySnmpV3",
            "CountTotals",
            "CountDetails",
            "Supplies",
            "Coverage"
        };

        private readonly IDeviceManager deviceManager;
        private readonly IDeviceCache deviceCache;
        private readonly IWebAppShutdown shutdown;

        public DeviceConfigDataController(IDeviceManager deviceManager, IDeviceCache deviceCache, IWebAppShutdown shutdown)
        {
            Guard.ArgumentNotNull(deviceManager, "deviceManager");
            this.deviceManager = deviceManager;
            this.deviceCache = deviceCache;
            this.shutdown = shutdown;
        }

        [Route("")]
        [ResponseType(typeof(Task<EnumerableResults<DeviceResponse>>))]
        [RequireApiKey]
        public async Task<EnumerableResults<DeviceResponse>> PostAsync(IList<DeviceRequest> deviceRequests)
        {
            Guard.ArgumentNotNull(deviceRequests, "deviceRequests");
            EnumerableResults<DeviceResponse> results = new EnumerableResults<DeviceResponse>();
            // Requests run concurrently, and WhenAll keeps results in request order. One request
            // failing validation throws and fails the whole batch.
            results.Results = await Task.WhenAll(deviceRequests.Select(request => SubmitAsync(request, shutdown.Token)));
            return results;
        }

        private async Task<DeviceResponse> SubmitAsync(DeviceRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");
            Guard.ArgumentNotNull(request.DeviceIdentifier, "deviceIdentifier");

            DeviceIdentifier identifier = request.DeviceIdentifier;
            // At least one of host name, IP address or device id is required.
            bool hasIdentification = false;
            if (identifier.Addressing != null && !string.IsNullOrEmpty(identifier.Addressing.HostName))
            {
                hasIdentification = true;
            }
            else if (identifier.Addressing != null && !string.IsNullOrEmpty(identifier.Addressing.IPAddress))
            {
                hasIdentification = true;
            }
            else if (identifier.DeviceIdentity != null && identifier.DeviceIdentity.DeviceId.HasValue)
            {
                hasIdentification = true;
            }

            if (!hasIdentification)
            {
                throw new ArgumentException("Missing Device Identification or Addressing", "deviceIdentifier");
            }

            if (request.ConfigItems == null)
            {
                throw new ArgumentException("Missing ConfigItems", "ConfigItems");
            }

            foreach (ConfigItem item in request.ConfigItems)
            {
                if (item == null)
                {
                    throw new ArgumentException("Missing ConfigItem", "ConfigItem");
                }

                if (string.IsNullOrEmpty(item.Name))
                {
                    throw new ArgumentException("Missing ConfigItem name", "ConfigItemName");
                }

                if (!IsInWhitelist(item.Name))
                {
                    // Renames the caller's item in place, for example "Foo" becomes
                    // "UnknownConfigItemName:Foo".
                    item.Name = NonWhitelistPrefix + item.Name;
                }
            }

            // When the cache knows the device, its identifier replaces the request's. Without a
            // cached device, ocvStatus stays at its default.
            DSDeviceResponseResult resolveResult = await deviceCache.ResolveDeviceAsync(request.DeviceIdentifier, true, cancelToken);
            OcvStatus ocvStatus = default(OcvStatus);
            DSDevice cacheDevice = resolveResult?.DSDevice;
            if (cacheDevice != null)
            {
                request.DeviceIdentifier = cacheDevice.ToDeviceIdentifier();
                ocvStatus = cacheDevice.GetOcvStatus();
            }

            string resolveState = resolveResult?.DeviceResponse?.State?.Result;
            // NotFound or Unreachable short-circuits. Every requested item gets the resolve state
            // and reason, and deviceManager is never called.
            if (resolveState == DeviceResultStatus.NotFound.ToString() || resolveState == DeviceResultStatus.Unreachable.ToString())
            {
                DeviceResponse failedResponse = new DeviceResponse
                {
                    DeviceIdentifier = resolveResult.DeviceResponse.DeviceIdentifier,
                    State = resolveResult.DeviceResponse.State,
                    OcvStatus = resolveResult.DeviceResponse.OcvStatus,
                    PerformanceMetrics = resolveResult.DeviceResponse.PerformanceMetrics,
                    ConfigItems = GetDeviceRequestconfigItems(request, resolveResult.DeviceResponse)
                };
                HideMetricsAndCredentials(failedResponse);
                return failedResponse;
            }

            DeviceResponse response = (await deviceManager.SubmitAsync(request, ocvStatus, cacheDevice, cancelToken)).Response;
            if (response != null)
            {
                HideMetricsAndCredentials(response);
            }

            return response;
        }

        private static IEnumerable<ConfigItemResponse> GetDeviceRequestconfigItems(DeviceRequest request, DeviceResponse response)
        {
            List<ConfigItemResponse> responseItems = new List<ConfigItemResponse>();
            foreach (ConfigItem item in request.ConfigItems)
            {
                responseItems.Add(GetConfigItemResponse(item, response));
            }

            return responseItems;
        }

        private static ConfigItemResponse GetConfigItemResponse(ConfigItem item, DeviceResponse response)
        {
            return new ConfigItemResponse
            {
                Name = item.Name,
                State = new State
                {
                    Result = response.State.Result,
                    Reason = response.State.Reason
                }
            };
        }

        private static void HideMetricsAndCredentials(DeviceResponse response)
        {
            if (response.DeviceIdentifier != null)
            {
                response.DeviceIdentifier.DeviceCredentials = null;
            }

            // Metrics and credentials are cleared on every response returned from here.
            response.PerformanceMetrics = null;

            foreach (ConfigItemResponse item in response.ConfigItems)
            {
                if (item != null && item.Name != null)
                {
                    // Replace removes the prefix anywhere in the name, not only at the start.
                    item.Name = item.Name.Replace(NonWhitelistPrefix, string.Empty);
                }
            }
        }

        private static bool IsInWhitelist(string configItemName)
        {
            // Blank names count as whitelisted. SubmitAsync already rejects null and empty names,
            // so only whitespace-only names reach this branch, and they stay unprefixed.
            return string.IsNullOrWhiteSpace(configItemName) ||
                   Whitelist.Any(whitelistName => string.Equals(whitelistName, configItemName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
