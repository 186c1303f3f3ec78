using System;
using System.Web.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.Web;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    [RoutePrefix("api/deviceNotificationCallback")]
    public class DeviceNotificationCallbackController : BaseInternalController
    {
        private readonly ICloudProxyInfo cloudProxyInfo;

        public DeviceNotificationCallbackController(ICloudProxyInfo cloudProxyInfo)
        {
            this.cloudProxyInfo = cloudProxyInfo;
        }

        [Route("")]
        [RequireApiKey]
        public void Post(DeviceNotificationCallback deviceNotificationCallback)
        {
            Guard.ArgumentNotNull(deviceNotificationCallback, "DeviceNotificationCallback");
            // The host is fixed to localhost, and UriBuilder supplies the http scheme. Each Post
            // replaces the stored Uri, so the latest registration wins.
            UriBuilder builder = new UriBuilder
            {
                Host = "localhost",
                Port = deviceNotificationCallback.Port,
                Path = deviceNotificationCallback.Path
            };
            cloudProxyInfo.DeviceChangeCallbackUri = builder.Uri;
        }
    }
}
