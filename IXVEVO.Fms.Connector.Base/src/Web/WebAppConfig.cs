/*
 * Reads web app settings from ICloudProxyData on each access instead of storing them. BaseUrls is
 * the list MainHub parses to find the local port for device-resolve posts.
 */
using System.Collections.Generic;
using IXVEVO.Fms.Common.DependencyInjection;

namespace IXVEVO.Fms.Connector.Base.Web
{
    /// <summary>
    /// Configuration object for Webapp
    /// </summary>
    public class WebAppConfig : IWebAppConfig
    {
        private readonly ICloudProxyData cloudProxyData;

        public WebAppConfig(ICloudProxyData cloudProxyData)
        {
            this.cloudProxyData = cloudProxyData;
        }

        public IContainer Container { get; set; }

        public IEnumerable<string> BaseUrls
        {
            get { return cloudProxyData.WebUIUrls; }
        }

        public string ConnectorGuid
        {
            get { return cloudProxyData.CloudProxyConfigurationData.CloudProxyID; }
        }

        public string HashedApiKey
        {
            get { return cloudProxyData.CloudProxyConfigurationData.ProxyApiKey; }
        }
    }
}
