/*
 * Handles host-name discovery work items by checking the request and passing the
 * resolve-and-discover flow to the executor. Requests are refused with a Failed response when
 * device-list mode is on or when the host name list is null or empty. Otherwise the handler awaits
 * PerformHostNameDiscoveryWork, which posts its results through the discovery callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class HostNameDiscoveryWorkHandler : DiscoveryWorkHandler
    {
        /// <summary>
        /// Kept separately from the base class's private field so this class can call the executor
        /// directly.
        /// </summary>
        private readonly IDiscoveryWorkExecutor discoveryWorkExecutor;

        public HostNameDiscoveryWorkHandler(IWorkResultResponder workResultResponder, IDiscoveryManager discovery, ICloudProxyData cloudProxyData, IDiscoveryWorkExecutor discoveryWorkExecutor)
            : base(workResultResponder, discovery, cloudProxyData, discoveryWorkExecutor)
        {
            Guard.ArgumentNotNull(discoveryWorkExecutor, "discoveryWorkExecutor");
            this.discoveryWorkExecutor = discoveryWorkExecutor;
        }

        /// <summary>
        /// This work type is passed to the executor and tags every result posted for these
        /// requests.
        /// </summary>
        public override WorkType WorkType => WorkType.ResolverHostNameDiscover;


        protected override async Task HandleAsync(IDictionary<string, string> correlationData, DiscoveryRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");

            // Checked before the host-name list, so a denied request fails even when its list is
            // valid.
            if (CloudProxyData.IsDeviceListUriMode)
            {
                var response = CreateFailedResponse(request);
                Tracer.InfoMsg("DeviceListUri mode enabled.  Host name discovery request denied.");
                base.PostResult(correlationData, response);
                return;
            }
            if (request.HostNames == null || !request.HostNames.Any())
            {
                var response = CreateFailedResponse(request);
                Tracer.InfoMsg("Invalid discovery request; null or empty Host Names list.");
                base.PostResult(correlationData, response);
                return;
            }
            else
            {
                // Awaiting keeps the work item open until the names are resolved and discovery has
                // been started; discovery results arrive later through the callback.
                await discoveryWorkExecutor.PerformHostNameDiscoveryWork(WorkType, correlationData, request, cancelToken);
            }
        }

        /// <summary>
        /// Produces the Failed, 100 percent, empty-device response used for both refusals above.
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

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(HostNameDiscoveryWorkHandler));
    }
}
