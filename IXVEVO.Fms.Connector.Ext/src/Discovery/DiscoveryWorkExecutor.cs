/*
 * Runs the shared steps for discovery work: resolving host names to addresses before a discovery,
 * and turning each discovery response into a posted work result plus device cache lookups.
 * PerformHostNameDiscoveryWork converts host names into single-address ranges and starts
 * discovery. In its callback it restores each device's host name from the name-to-address map
 * before handing the response to HandleDiscoveryResponse. HandleDiscoveryResponse first posts the
 * response, with addresses suppressed per the cloud proxy setting. It then asks the device cache
 * to resolve each device until cancellation is requested.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class DiscoveryWorkExecutor : IDiscoveryWorkExecutor
    {
        private readonly IDomainNameResolution domainNameResolution;
        private readonly IWorkResultResponder responder;
        private readonly IDiscoveryManager discovery;
        private readonly IDeviceCache deviceCache;
        private readonly ICloudProxyData cloudProxyData;

        public DiscoveryWorkExecutor(IDomainNameResolution domainNameResolution, IWorkResultResponder responder, IDiscoveryManager discovery, IDeviceCache deviceCache, ICloudProxyData cloudProxyData)
        {
            this.domainNameResolution = domainNameResolution;
            this.responder = responder;
            this.discovery = discovery;
            this.deviceCache = deviceCache;
            this.cloudProxyData = cloudProxyData;
        }


        /// <summary>
        /// Expects request.HostNames to be non-null; HostNameDiscoveryWorkHandler checks that
        /// before calling. Names are resolved one at a time, in list order.
        /// </summary>
        public async Task PerformHostNameDiscoveryWork(WorkType workType, IDictionary<string, string> correlationData, DiscoveryRequest request, CancellationToken cancelToken)
        {
            tracer.DebugMsg("Performing a hostname discovery");
            Dictionary<string, string> ipToHostNameMap = new Dictionary<string, string>();
            List<DiscoveryRange> ipRanges = new List<DiscoveryRange>();
            foreach (string hostName in request.HostNames)
            {
                // One blank name fails the whole request: a Failed response is posted and no
                // discovery starts, even for names already resolved.
                if (string.IsNullOrEmpty(hostName))
                {
                    var discoveryResponse = CreateFailedResponse(request);
                    tracer.InfoMsg("Invalid discovery request; null or empty Host Name value in list.");
                    responder.PostResult(new WorkResult(workType, correlationData, discoveryResponse));
                    return;
                }
                else
                {
                    string resolvedIp = await domainNameResolution.RetrieveIPAddressAsync(hostName);
                    // A name that does not resolve is dropped without a failed response; if none
                    // resolve, discovery still starts with an empty range list.
                    if (resolvedIp != null)
                    {
                        // A name that resolves to an address already listed is skipped, so the
                        // first name for that address is kept.
                        if (!ipToHostNameMap.ContainsKey(resolvedIp))
                        {
                            ipToHostNameMap.Add(resolvedIp, hostName);
                            ipRanges.Add(new DiscoveryRange { StartIP = resolvedIp, EndIP = resolvedIp });
                        }
                    }
                }
            }

            // The caller's request object is changed in place: its ranges are replaced by the
            // resolved single addresses.
            request.Ranges = ipRanges;
            discovery.Start(correlationData, request, (callbackCorrelationData, response) =>
            {
                if (response != null && response.Devices != null)
                {
                    foreach (DiscoveredDevice device in response.Devices)
                    {
                        if (device != null && device.IPAddress != null)
                        {
                            string hostName;

                            if (ipToHostNameMap.TryGetValue(device.IPAddress, out hostName))
                            {
                                if (hostName != null)
                                {
                                    device.HostName = hostName;
                                }
                            }
                        }
                    }
                }
                HandleDiscoveryResponse(workType, cancelToken, callbackCorrelationData, response);
            });
        }



        public void HandleDiscoveryResponse(WorkType workType, CancellationToken cancelToken, IDictionary<string, string> callbackCorrelationData, DiscoveryResponse response)
        {
            // The result is posted before any cache work; a null response is posted as a null
            // payload before the method returns.
            responder.PostResult(new WorkResult(workType, callbackCorrelationData, response?.CreateIPAddressSuppressedResponse(cloudProxyData.IPAddressIsNotExposed)));
            if (response is null) return;

            if (response.Devices != null)
            {
                foreach (DiscoveredDevice device in response.Devices)
                {
                    // Cancellation is checked before each device, so devices after that point are
                    // never sent to the cache.
                    if (cancelToken.IsCancellationRequested)
                    {
                        tracer.InfoMsg("Cancelling all discoveries. Stop resolving devices.");
                        break;
                    }

                    DeviceIdentifier devid = new DeviceIdentifier
                    {
                        DeviceIdentity = new DeviceIdentity
                        {
                            ModelName = device.ModelName,
                            SerialNumber = device.SerialNumber,
                        },
                        Addressing = new Addressing
                        {
                            HostName = device.HostName,
                            IPAddress = device.IPAddress
                        }
                    };
                    // The returned task is not awaited, so each resolution is started and the loop
                    // moves on without waiting for it.
                    deviceCache.ResolveDeviceAsync(devid, cancelToken);
                }
            }
        }

        /// <summary>
        /// Builds a response with Failed status, 100 percent and an empty device list, the same
        /// shape as the handlers' refusal responses.
        /// </summary>
        private static DiscoveryResponse CreateFailedResponse(DiscoveryRequest request)
        {
            var discoveryResponse = new DiscoveryResponse
            {
                JobId = request.JobId,
                PercentComplete = 100,
                Status = "Failed",
                Devices = new List<DiscoveredDevice>(),
            };

            return discoveryResponse;
        }

        static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryWorkExecutor));

    }
}
