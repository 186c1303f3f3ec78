/*
 * Gathers the calls a proxy makes to its server, such as registering, unregistering, reporting
 * proxy, discovery and diagnostic data, and reading plugin manifests, XMPP, contact and
 * device-model settings, on top of plugin result posting and file download.
 */
using System;
using System.Collections.Generic;
using System.Net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.MefContract;

namespace IXVEVO.Fms.Proxy.ServerComm
{
    public interface IServerRestComm : IPostPluginsResults, IGetFileDownload
    {
        // proxy
        CloudProxyConfiguration Register(CloudProxyIdentification identity);

        /// <summary>
        /// Returns only the HTTP status code, so callers check the outcome rather than reading a
        /// response body.
        /// </summary>
        HttpStatusCode CloudProxyInformationUpdate(CloudProxyInformation cloudProxyInformation);

        bool Unregister();

        // discovery
        HttpStatusCode PutDiscoveryUpdateInfo(Uri uri, DiscoveryUpdateInfo discoveryUpdateInfo);

        // plugin
        IList<ManifestResponseItem> GetManifest { get; }

        IList<string> GetMissingDll(IList<string> list, string pluginPath);

        // XMPP
        XmppConfig XmppConfig { get; }

        // Contacts
        ContactInfo ContactInfo { get; }

        // AgentConfig
        IList<string> DeviceModelNames { get; }

        //diagnostic
        HttpStatusCode PutProxyDiagnosticsResults(IList<ConnectionDiagnosisResult> results, Guid proxyId);
    }
}
