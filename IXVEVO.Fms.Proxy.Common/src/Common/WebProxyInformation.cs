/*
 * Holds proxy settings and turns them into a NetworkInformationWebProxy. The getter builds a new
 * object on every call and takes its server and port from the source that WebProxySelection picks.
 */
using System;
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Proxy.Common
{
    public class WebProxyInformation
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsUserStored { get; set; }
        public string UserDefinedServer { get; set; }
        public int UserDefinedPort { get; set; }
        public string AutoConfigServer { get; set; }
        public bool UseCredentials { get; set; }
        public WebProxySelection WebProxySelection { get; set; }

        /// <summary>
        /// Auto-config sets only Server, from AutoConfigServer, and user-defined sets both Server
        /// and Port. Any other selection builds a CloudProxyInfo on ConfigFile.Instance and asks
        /// its WebProxy which proxy serves FmsLocation; if FmsLocation is null, Server and Port are
        /// left unset. UseCredentials is copied in every case.
        /// </summary>
        public NetworkInformationWebProxy NetworkInformationWebProxy
        {
            get
            {                
                var result = new NetworkInformationWebProxy();
                
                if (this.WebProxySelection == WebProxySelection.UseAutoConfigScript)
                {
                    result.Server = this.AutoConfigServer;
                }
                else if (this.WebProxySelection == WebProxySelection.UseUserDefined)
                {
                    result.Port = this.UserDefinedPort;
                    result.Server = this.UserDefinedServer;
                }
                else
                {
                    var proxyInfo = new CloudProxyInfo(ConfigFile.Instance);
                    if (proxyInfo.FmsLocation != null)
                    {
                        var proxyUri = proxyInfo.WebProxy.GetProxy(new Uri(proxyInfo.FmsLocation));
                        result.Server = proxyUri.Host;
                        result.Port = proxyUri.Port;
                    }
                }

                result.UseCredentials = this.UseCredentials;
                
                return result;
            }
        }

        public WebProxyInformation()
        {
        }
    }
}
