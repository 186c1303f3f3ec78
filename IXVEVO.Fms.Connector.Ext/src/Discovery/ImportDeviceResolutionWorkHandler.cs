/*
 * Handles import resolution work by turning a host name or IP address from the request into a
 * single-address discovery. The outcome is posted under the "Descriptor" value from the
 * correlation data. A host name that cannot be resolved is reported with HostnameResolutionFailed
 * set, and no discovery is started for it. Each discovery callback wraps the response in an
 * ImportDeviceResolutionResponse and posts it with the same descriptor.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    public class ImportDeviceResolutionWorkHandler : WorkHandler<ImportDeviceResolutionRequest, ImportDeviceResolutionResponse>
    {
        private IDiscoveryManager discoveryManager;
        private IDomainNameResolution domainNameResolution;

        public ImportDeviceResolutionWorkHandler(IWorkResultResponder responder, IDiscoveryManager discoveryManager, IDomainNameResolution domainNameResolution)
            : base(responder)
        {
            this.discoveryManager = discoveryManager;
            this.domainNameResolution = domainNameResolution;
        }

        public override WorkType WorkType
        {
            get { return WorkType.ImportDeviceResolutionResponse; }
        }

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("ImportDeviceResolutionWorkHandler", typeof(ImportDeviceResolutionWorkHandler));

        protected override async Task HandleAsync(IDictionary<string, string> correlationData, ImportDeviceResolutionRequest request, CancellationToken cancelToken)
        {
            // Without a descriptor there is nothing to post the result under, so the request is
            // only logged and dropped.
            if (!correlationData.ContainsKey("Descriptor"))
            {
                Tracer.ErrorMsg("No Descriptor was sent with the ImportDeviceResolutionRequest");
                return;
            }

            // Both branches below share this one request object, and each sets its ranges just
            // before starting discovery.
            DiscoveryRequest discoveryRequest = new DiscoveryRequest
            {
                RouterHops = 4,
                DevicesPerResult = 1,
                UseActiveDirectory = true
            };

            // When both a host name and an IP are given, both branches run and two discoveries
            // start, each posting its own result. When neither is given, nothing is posted.
            if (!string.IsNullOrEmpty(request.Hostname))
            {
                string ipAddress = await domainNameResolution.RetrieveIPAddressAsync(request.Hostname);
                if (ipAddress == null)
                {
                    // A failed lookup posts a result at once; the IP branch below still runs if an
                    // IP was also given.
                    base.PostResult(correlationData["Descriptor"], correlationData, new ImportDeviceResolutionResponse() { HostnameResolutionFailed = true });
                }
                else
                {
                    discoveryRequest.Ranges = new DiscoveryRange[] { new DiscoveryRange() { StartIP = ipAddress, EndIP = ipAddress } };
                    DiscoverAndPostResult(correlationData, discoveryRequest);
                }
            }

            if (!string.IsNullOrEmpty(request.IP))
            {
                discoveryRequest.Ranges = new DiscoveryRange[] { new DiscoveryRange() { StartIP = request.IP, EndIP = request.IP } };
                DiscoverAndPostResult(correlationData, discoveryRequest);
            }
        }


        private void DiscoverAndPostResult(IDictionary<string, string> correlationData, DiscoveryRequest discoveryRequest)
        {
            discoveryManager.Start(correlationData, discoveryRequest, (callbackCorrelationData, response) =>
            {
                // The descriptor is read from the correlation data returned with the callback, not
                // from the dictionary passed to Start.
                base.PostResult(callbackCorrelationData["Descriptor"], callbackCorrelationData, new ImportDeviceResolutionResponse { DiscoveryResponse = response });
            });
        }
    }
}
