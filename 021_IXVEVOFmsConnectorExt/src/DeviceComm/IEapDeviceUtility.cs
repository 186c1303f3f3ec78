namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System.Net;
    using System.Net.Sockets;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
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
