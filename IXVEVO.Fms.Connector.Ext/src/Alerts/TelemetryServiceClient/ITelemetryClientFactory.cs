using System;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient
{
    /// <summary>
    /// Interface for classes to acquire instances of the ITelemetryServiceClientV1 class.
    /// </summary>
    public interface ITelemetryClientFactory
    {
        /// <summary>
        /// Instance creation abstraction method.
        /// </summary>
        /// <param name="baseAddress">The Url for the device being worked with</param>
        /// <returns>A suitable (protocol version) client object</returns>
        ITelemetryServiceClientV1 CreateClient(Uri baseAddress);
    }
}
