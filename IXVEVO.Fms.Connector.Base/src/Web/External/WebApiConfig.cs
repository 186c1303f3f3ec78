using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    /// <summary>
    /// Configuration object for Webapp.
    /// </summary>
    public class WebApiConfig : IWebApiConfig
    {
        private readonly ICloudProxyData cloudProxyData;

        public WebApiConfig(ICloudProxyData cloudProxyData)
        {
            this.cloudProxyData = cloudProxyData;
        }

        /// <summary>
        /// Gets or sets the component container used just prior to startup.
        /// </summary>
        public IContainer Container { get; set; }

        /// <summary>
        /// Read through on every get, not cached; ports are kept as strings.
        /// </summary>
        public string UdpPort
        {
            get
            {
                return cloudProxyData.UdpPort;
            }
        }
        public string WebApiPort
        {
            get
            {
                return cloudProxyData.WebApiPort;
            }
        }
    }
}
