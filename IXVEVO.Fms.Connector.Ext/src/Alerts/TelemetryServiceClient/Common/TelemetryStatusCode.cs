namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common
{
    /// <summary>
    /// The outcome of a telemetry service call, from its HTTP status.
    /// </summary>
    public enum TelemetryStatusCode
    {
        Unknown,
        Success,
        Failure,
        Unauthorized,
        Forbidden,
        NoTelemetryLicense
    }
}
