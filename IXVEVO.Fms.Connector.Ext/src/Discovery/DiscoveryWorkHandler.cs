/*
 * Handles plain discovery work items. When device-list mode is on, the request is refused at once
 * with a Failed response. Otherwise discovery starts, and each callback is passed to the executor
 * to post the result and resolve devices. HandleAsync returns a completed task straight away, so
 * results arrive only through the discovery callbacks.
 */
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class DiscoveryWorkHandler : WorkHandler<DiscoveryRequest, DiscoveryResponse>
    {
        private readonly IDiscoveryWorkExecutor discoveryWorkExecutor;

        protected IDiscoveryManager DiscoveryManager { get; }

        /// <summary>
        /// Read by HostNameDiscoveryWorkHandler as well, for its own device-list mode check.
        /// </summary>
        protected ICloudProxyData CloudProxyData { get; }


        #region Construction

        /// <summary>
        /// Only the discovery manager is guarded here; the other arguments are stored as given.
        /// </summary>
        public DiscoveryWorkHandler(IWorkResultResponder workResultResponder, IDiscoveryManager discovery, ICloudProxyData cloudProxyData, IDiscoveryWorkExecutor discoveryWorkExecutor)
            : base(workResultResponder)
        {
            Guard.ArgumentNotNull(discovery, "discovery");

            this.DiscoveryManager = discovery;
            this.CloudProxyData = cloudProxyData;
            this.discoveryWorkExecutor = discoveryWorkExecutor;
        }

        #endregion

        #region WorkHandler

        public override WorkType WorkType => WorkType.ResolverDiscover;


        protected override Task HandleAsync(IDictionary<string, string> correlationData, DiscoveryRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");

            if (CloudProxyData.IsDeviceListUriMode)
            {
                // The refusal carries 100 percent, so it reads as finished rather than in
                // progress.
                DiscoveryResponse response = new DiscoveryResponse
                {
                    JobId = request.JobId,
                    PercentComplete = 100,
                    Status = DiscoveryResponseStatus.Failed.ToString(),
                    Devices = new List<DiscoveredDevice>()
                };

                Tracer.InfoMsg("DeviceListUri mode enabled.  Discovery request denied; JobId={0}", null, request.JobId);
                base.PostResult(correlationData, response.CreateIPAddressSuppressedResponse(CloudProxyData.IPAddressIsNotExposed));
            }
            else
            {
                this.DiscoveryManager.Start(correlationData, request, (callbackCorrelationData, response) =>
                {
                    // WorkType is read inside the callback, so the posted result carries this
                    // handler's own work type.
                    discoveryWorkExecutor.HandleDiscoveryResponse(WorkType, cancelToken, callbackCorrelationData, response);
                });
            }

            return Task.FromResult(0);
        }

        #endregion

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryWorkHandler));
    }
}
