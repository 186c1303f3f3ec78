using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;

namespace IXVEVO.Fms.Connector.Ext.RemoteEws
{
    /// <summary>
    /// Published when the cloud asks for a remote EWS session with a reachable device: the device,
    /// the cloud's relay location, and whether the device's web server guards against request
    /// forgery.
    /// </summary>
    public class RemoteEwsEvent : FmsEvent
    {
        public RemoteEwsEvent(DeviceIdentifier deviceIdentifier, string remoteEwsWebServiceLocation, bool isCSRFSupported)
        {
            DeviceIdentifier = deviceIdentifier;
            RemoteEwsWebServiceLocation = remoteEwsWebServiceLocation;
            IsCSRFSupported = isCSRFSupported;
        }

        public DeviceIdentifier DeviceIdentifier { get; }

        public string RemoteEwsWebServiceLocation { get; }

        public bool IsCSRFSupported { get; }
    }
}
