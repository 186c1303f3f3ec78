using System.Web.Http;
using System.Web.Http.Description;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.Web;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Anonymous, read-only view of IsDeviceListUriMode as it is at request time.
    /// ApiExplorerSettings hides it from generated API descriptions.
    /// </summary>
    [RoutePrefix("api/devicelisturi")]
    public class DeviceListUriController : BaseInternalController
    {
        private readonly ICloudProxyData cloudProxyData;

        public DeviceListUriController(ICloudProxyData cloudProxyData)
        {
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            this.cloudProxyData = cloudProxyData;
        }

        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("")]
        [HttpGet]
        [AllowAnonymousAccess]
        public DeviceListUriInfo Get()
        {
            return new DeviceListUriInfo
            {
                IsDeviceListUriEnabled = cloudProxyData.IsDeviceListUriMode
            };
        }
    }
}
