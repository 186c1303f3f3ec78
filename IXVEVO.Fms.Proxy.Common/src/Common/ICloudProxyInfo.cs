/*
 * Declares the identity of the cloud proxy. It holds the proxy id, the authorization key, the
 * server location and versions, the proxy type, the web proxy information and an IWebProxy, and it
 * raises a Changed event.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;

    using IXVEVO.Fms.Common.Api.Proxy;

    public interface ICloudProxyInfo
    {
        Guid ProxyId { get; set; }

        /// <summary>
        /// AuthorizationKey returns an array, so the CA1819 warning about array-returning
        /// properties is suppressed here.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        byte[] AuthorizationKey { get; set; }

        string FmsLocation { get; set; }

        string FmsVersion { get; }

        string Version { get; set; }
        
        CloudProxyInformationCloudProxyType? CloudProxyType { get; set; }

        WebProxyInformation WebProxyInformation { get; set; }

        IWebProxy WebProxy { get; }

        event EventHandler Changed;
    }
}
