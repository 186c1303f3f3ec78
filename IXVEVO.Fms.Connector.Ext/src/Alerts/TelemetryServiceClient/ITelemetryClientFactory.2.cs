using System;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Alert service client factory interface
    /// </summary>
    public interface ITelemetryClientFactory
    {
        /// <summary>
        /// Creates V1 client instance.
        /// </summary>
        /// <param name="baseAddress">alert service endpoint.</param>
        /// <returns>V1 client instance.</returns>
        ITelemetryServiceClientV1 CreateClient(Uri baseAddress);
    }
}
