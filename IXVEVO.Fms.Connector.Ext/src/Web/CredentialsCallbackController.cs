using System;
using System.Web.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.Web;

namespace IXVEVO.Fms.Connector.Ext.Web
{
    [RoutePrefix("api/credentialsCallback")]
    public class CredentialsCallbackController : BaseInternalController
    {
        private readonly ICloudProxyInfo cloudProxyInfo;

        public CredentialsCallbackController(ICloudProxyInfo cloudProxyInfo)
        {
            this.cloudProxyInfo = cloudProxyInfo;
        }

        [Route("")]
        [RequireApiKey]
        public void Post(CredentialsCallback credentialsCallback)
        {
            Guard.ArgumentNotNull(credentialsCallback, "CredentialsCallback");
            UriBuilder builder = new UriBuilder
            {
                Host = "localhost",
                Port = credentialsCallback.Port,
                Path = credentialsCallback.Path
            };
            cloudProxyInfo.CredentialCallbackUri = builder.Uri;
        }
    }
}
