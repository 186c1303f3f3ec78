/*
 * Handles a CancelDiscovery work item by passing its job id to the discovery manager and finishing
 * at once. The container registers that manager as a singleton, so the cancel reaches the same
 * instance used elsewhere.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class CancelDiscoveryWorkHandler : WorkHandler<CancelDiscoveryRequest, DiscoveryResponse>
    {
        /// <summary>
        /// Trace output from this class is logged under the DiscoveryWorkHandler type.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(
            typeof (DiscoveryWorkHandler));

        private readonly IDiscoveryManager manager;

        public CancelDiscoveryWorkHandler(IWorkResultResponder responder, IDiscoveryManager manager)
            : base(responder)
        {
            Guard.ArgumentNotNull(manager, "manager");

            this.manager = manager;
        }

        public override WorkType WorkType
        {
            get { return WorkType.CancelDiscovery; }
        }

        protected override Task HandleAsync(
            IDictionary<string, string> correlationData, CancelDiscoveryRequest request, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, "request");

            Tracer.InfoMsg("Canceling jobId={0}", null, request.JobId);

            // Cancel runs synchronously, so the returned task is already complete when the caller
            // receives it.
            manager.Cancel(request.JobId);

            return Task.FromResult(0);
        }
    }
}
