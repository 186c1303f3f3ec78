namespace IXVEVO.Fms.Proxy.UI
{
    using IXVEVO.Fms.Proxy.Common;

    /// <summary>
    /// Opens the duplex channel to the Proxy's ICloudConnector service with the given callback.
    /// </summary>
    public interface IConnectionFactory
    {
        ICloudConnector Create(ICloudConnectorCallback callback);
    }
}
