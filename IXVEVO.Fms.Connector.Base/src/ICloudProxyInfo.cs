/*
 * Holds the connector's identity and server link: a GUID and an optional numeric id, an
 * authorization key, the FMS location, proxy settings and callback Uris, most of them settable.
 */
using System;
using System.Net;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ICloudProxyInfo
    {
        Guid ConnectorGuid { get; set; }

        /// <summary>
        /// Nullable int, unlike the Guid ConnectorGuid, so this id can be absent.
        /// </summary>
        int? ConnectorId { get; set; }

        byte[] AuthorizationKey { get; set; }

        string FmsLocation { get; set; }

        string FmsVersion { get; }

        string Version { get; }

        string ProxyApiKey { get; set; }

        Uri CredentialCallbackUri { get; set; }

        Uri DeviceChangeCallbackUri { get; set; }

        CloudProxyInformationCloudProxyType? CloudProxyType { get; set; }

        WebProxyInformation WebProxyInformation { get; set; }

        IWebProxy WebProxy { get; }

        bool UseMockDiscovery { get; }

        string SignalingId { get; set; }
    }
}
