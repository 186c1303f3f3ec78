namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using IXVEVO.Fms.Common.Api.Proxy;
    using EAP = EapDeviceLib;

    /// <summary>
    /// The public members of EapDeviceUtility, its one implementation.
    /// </summary>
    public interface IEapDeviceUtility
    {
        EAP.DeviceAccess CreateDeviceAccess(DeviceRequest request);
        EAP.DeviceAccess CreateDeviceAccess(DeviceRequest request, DeviceCredentials credentials);
        EAP.DeviceCredentials CreateCredentials(DeviceCredentials commonCredentials);
    }
}
