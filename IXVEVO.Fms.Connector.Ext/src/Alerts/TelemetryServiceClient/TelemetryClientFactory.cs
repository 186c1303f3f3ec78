using System;
using IXVEVO.Fms.Common.HttpClient.Clients;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Class the Resource Server can use to acquire instances of the TelemetryServiceClient class.
    /// 
    /// This should be instantiated via the standard/default constructor for the DI container.
    /// </summary>
    public class TelemetryClientFactory : ITelemetryClientFactory
    {
        /// <summary>
        /// Http client.
        /// </summary>
        private readonly IHttpClient httpClient;

        /// <summary>
        /// The url construction helper for the Telemetry Service.
        /// </summary>
        private readonly ITelemetryUriHelper uriHelper;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryClientFactory"/> class.
        /// </summary>
        /// <param name="httpClient">Http client</param>
        /// <param name="uriHelper">The url construction helper for the Telemetry Service.</param>
        public TelemetryClientFactory(IHttpClient httpClient, ITelemetryUriHelper uriHelper)
        {
            // Both dependencies are shared by every client this factory creates.
            Guard.ArgumentNotNull(httpClient, "httpClient");
            Guard.ArgumentNotNull(uriHelper, "uriHelper");

            this.httpClient = httpClient;
            this.uriHelper = uriHelper;
        }

        /// <summary>
        /// Method used to create the client object.  Called on a per device/request basis.
        /// </summary>
        /// <param name="baseAddress">Device Telemetry service URL</param>
        /// <returns>A object of type ITelemetryServiceClientV1</returns>
        public ITelemetryServiceClientV1 CreateClient(Uri baseAddress)
        {
            Guard.ArgumentNotNull(baseAddress, "baseAddress");
            // Each client sets BaseAddress on the shared http client, so the most recently created
            // client's address takes effect for all of them.
            return new TelemetryServiceClientV1(this.httpClient, this.uriHelper, baseAddress);
        }
    }
}
