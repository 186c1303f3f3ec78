namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Threading.Tasks;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of IsvCredManager, its one implementation.
    /// </summary>
    public interface IIsvCredManager
    {
        Task<DeviceCredentials> GetDeviceCredentialsAsync(DeviceIdentifier identifier);
        void Dispose();
    }
}
