namespace IXVEVO.Fms.Proxy.ServerComm
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Http;
    using IXVEVO.Fms.Common.MefContract;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Proxy.Common;
    using Newtonsoft.Json;

    /// <summary>
    /// The Proxy's REST calls to the cloud at FmsLocation, in JSON, authenticated (by ServerHttpRequest) with the
    /// proxy id and the key the registration gave: registration and unregistration, the proxy information, the XMPP
    /// settings, the contacts, the device model names, the diagnosis results, the plug-in manifest and files, and the
    /// discovery and plug-in progress put to the URIs the cloud named in its request.
    /// </summary>
    public class ServerRestComm : IServerRestComm
    {
        /// <summary>
        /// The component name written with each audit log error.
        /// </summary>
        private const string ComponentName = "IXVEVO.Fms.Proxy.ServerComm.ServerRestComm";
        private const string JsonContentType = "application/json";
        private readonly IServerHttpRequest serverHttpRequest;
        private readonly ICloudProxyInfo proxyInfo;
        private readonly ICloudProxyAuditLogger log;

        public ServerRestComm(IServerHttpRequest serverHttpRequest, ICloudProxyInfo proxyInfo, ICloudProxyAuditLogger log)
        {
            Guard.ArgumentNotNull(serverHttpRequest, "serverHttpRequest");
            Guard.ArgumentNotNull(proxyInfo, "proxyInfo");
            Guard.ArgumentNotNull(log, "log");
            this.serverHttpRequest = serverHttpRequest;
            this.proxyInfo = proxyInfo;
            this.log = log;
        }

        public IList<ManifestResponseItem> GetManifest
        {
            get { return this.Get<List<ManifestResponseItem>>("ProxyAPI/Plugins/Manifest"); }
        }

        public XmppConfig XmppConfig
        {
            get { return this.Get<XmppConfig>("ProxyAPI/Proxies/XmppConfig"); }
        }

        public ContactInfo ContactInfo
        {
            get { return this.Get<ContactInfo>("ProxyAPI/Proxies/ContactInfo"); }
        }

        public IList<string> DeviceModelNames
        {
            get { return this.Get<List<string>>("ProxyAPI/DeviceModelNames"); }
        }

        /// <summary>
        /// Registers with the registration key; a refused key (400 or 403) is an ArgumentException, any other failure
        /// gives null.
        /// </summary>
        public CloudProxyConfiguration Register(CloudProxyIdentification identity)
        {
            Guard.ArgumentNotNull(identity, "identity");
            // Send throws WebException when there is no response at all, so Register can also
            // throw that, besides ArgumentException.
            var response = this.Send(this.Address("ProxyAPI/Proxies"), "POST", JsonConvert.SerializeObject(identity));
            try
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                        // OK and Created both carry the configuration in the body.
                        return JsonConvert.DeserializeObject<CloudProxyConfiguration>(ReadBody(response));
                    case HttpStatusCode.BadRequest:
                    case HttpStatusCode.Forbidden:
                        throw new ArgumentException("The cloud refused the registration: " + response.StatusCode, "identity");
                    default:
                        this.log.LogError(ComponentName, "Registration answered " + response.StatusCode);
                        return null;
                }
            }
            finally
            {
                // Closed on every path, including the throw, so the connection is released.
                response.Close();
            }
        }

        public HttpStatusCode CloudProxyInformationUpdate(CloudProxyInformation cloudProxyInformation)
        {
            return this.Put(this.Address("ProxyAPI/Proxies/CloudProxyInformation"), cloudProxyInformation);
        }

        public bool Unregister()
        {
            var response = this.Send(this.Address("ProxyAPI/Proxies"), "DELETE", null);
            try
            {
                // Both 200 and 204 count as done; any other status gives false.
                return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent;
            }
            finally
            {
                response.Close();
            }
        }

        public HttpStatusCode PutDiscoveryUpdateInfo(Uri uri, DiscoveryUpdateInfo discoveryUpdateInfo)
        {
            Guard.ArgumentNotNull(uri, "uri");
            // The cloud's URI is used as given, not built from FmsLocation.
            return this.Put(uri.ToString(), discoveryUpdateInfo);
        }

        public HttpStatusCode PutProxyDiagnosticsResults(IList<ConnectionDiagnosisResult> results, Guid proxyId)
        {
            return this.Put(this.Address(string.Format(CultureInfo.InvariantCulture, "ProxyAPI/Proxies/{0}/DiagnosticResults", proxyId)), results);
        }

        /// <summary>
        /// Unlike the other calls, this returns the open response, and the caller must close it.
        /// </summary>
        public IHttpWebResponseWrapper PutPluginsUpdateInfo(Uri uri, PluginsUpdateInfo pluginsUpdateInfo)
        {
            Guard.ArgumentNotNull(uri, "uri");
            return this.Send(uri.ToString(), "PUT", JsonConvert.SerializeObject(pluginsUpdateInfo));
        }

        /// <summary>
        /// Downloads each named file of the cloud's plug-in store into pluginPath; gives the files written, so a
        /// shorter list tells that one could not be had.
        /// </summary>
        public IList<string> GetMissingDll(IList<string> list, string pluginPath)
        {
            Guard.ArgumentNotNull(list, "list");
            Guard.ArgumentNotNullOrEmpty(pluginPath, "pluginPath");
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(pluginPath);
            var written = new List<string>();
            foreach (var name in list)
            {
                // Any directory part is stripped, so "sub/a.dll" is fetched and written as "a.dll"
                // directly in pluginPath. The name is escaped for the URL.
                var fileName = Path.GetFileName(name);
                var response = this.Send(this.Address("ProxyAPI/Plugins/Files/" + Uri.EscapeDataString(fileName)), "GET", null);
                try
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        this.log.LogError(ComponentName, "Plug-in file " + fileName + " answered " + response.StatusCode);
                        // A failed file is logged and skipped, not thrown, so the returned list is
                        // shorter.
                        continue;
                    }

                    var target = Path.Combine(pluginPath, fileName);
                    // File.Create overwrites an existing file of the same name.
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }

                    written.Add(target);
                }
                finally
                {
                    response.Close();
                }
            }

            return written;
        }

        /// <summary>
        /// Any status other than 200 is logged and gives null. A body of "null" also gives null.
        /// </summary>
        private T Get<T>(string path) where T : class
        {
            var response = this.Send(this.Address(path), "GET", null);
            try
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    this.log.LogError(ComponentName, path + " answered " + response.StatusCode);
                    return null;
                }

                // The body is read as UTF-8 whatever charset the response names.
                return JsonConvert.DeserializeObject<T>(ReadBody(response));
            }
            finally
            {
                response.Close();
            }
        }

        private HttpStatusCode Put(string address, object body)
        {
            var response = this.Send(address, "PUT", JsonConvert.SerializeObject(body));
            try
            {
                return response.StatusCode;
            }
            finally
            {
                response.Close();
            }
        }

        private IHttpWebResponseWrapper Send(string address, string method, string payload)
        {
            var response = this.serverHttpRequest.SendRequest(address, payload, JsonContentType, Encoding.UTF8, method);
            if (response == null)
            {
                // Turning null into an exception lets every caller close the response without a
                // null check.
                throw new WebException("No answer from " + address);
            }

            return response;
        }

        private string Address(string path)
        {
            // Trailing slashes are trimmed so the join has exactly one: "X//" and "P" give "X/P".
            // A null FmsLocation gives "/P".
            var fmsLocation = this.proxyInfo.FmsLocation ?? string.Empty;
            return fmsLocation.TrimEnd('/') + "/" + path;
        }

        private static string ReadBody(IHttpWebResponseWrapper response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
