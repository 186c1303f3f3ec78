using System.Net.NetworkInformation;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    /// <summary>
    /// The common name of the connector certificate: this machine's host name, with its domain
    /// when it has one.
    /// </summary>
    internal class NetworkCommonNameResolver : ICommonNameResolver
    {
        public string Resolve()
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            return string.IsNullOrEmpty(properties.DomainName) ? properties.HostName : properties.HostName + "." + properties.DomainName;
        }
    }
}
