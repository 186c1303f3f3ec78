using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// This machine's host name, addresses and system proxy.
    /// </summary>
    public class LocalNetworkInfo : ILocalNetworkInfo
    {
        public string HostName
        {
            // Only a SocketException gives null; any other exception reaches the caller.
            get
            {
                try
                {
                    return Dns.GetHostName();
                }
                catch (SocketException ex)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LocalNetworkInfo:HostName:" + ex.Message);
                    return null;
                }
            }
        }

        public IPAddress LocalIPv4Address
        {
            get
            {
                // Takes the first IPv4 address in resolver order. Gives null when there is none,
                // or when resolution failed and the list is empty.
                foreach (IPAddress address in LocalIPAddresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return address;
                    }
                }

                return null;
            }
        }

        public Collection<IPAddress> LocalIPAddresses
        {
            get
            {
                // A new collection is made on each read. The host is resolved every time, and the
                // result is never null.
                var list = new Collection<IPAddress>();
                try
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::LocalNetworkInfo:LocalIPAddresses");
                    foreach (IPAddress address in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                    {
                        list.Add(address);
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::LocalNetworkInfo:LocalIPAddresses");
                }
                catch (Exception ex)
                {
                    // A host name that does not resolve leaves the list empty.
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Error::LocalNetworkInfo:LocalIPAddresses:" + ex.Message);
                }

                return list;
            }
        }

        public IWebProxy SystemWebProxy
        {
            get { return WebRequest.GetSystemWebProxy(); }
        }
    }

    /// <summary>
    /// The proxy the client's calls go through: the proxy set in the registry (Proxy), else the system proxy.
    /// </summary>
    public class CloudProxyInfo : ICloudProxyInfo
    {
        public event EventHandler Changed;

        /// <summary>
        /// Built on each read from the current setting, so a changed proxy applies to the next
        /// caller.
        /// </summary>
        public IWebProxy WebProxy
        {
            get
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::CloudProxyInfo:WebProxy");
                ProxyInfo proxy = Utility.UtilityInstance.ProxySetting();
                if (proxy == null || proxy.UseDefault)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CloudProxyInfo:WebProxy: system proxy");
                    return WebRequest.GetSystemWebProxy();
                }

                var webProxy = new System.Net.WebProxy(new Uri(string.Format("http://{0}:{1}", proxy.ProxyAddress, proxy.ProxyPort)));
                if (proxy.UseProxyCred)
                {
                    // Without UseProxyCred no credentials are set, even if a user name is stored.
                    webProxy.Credentials = new NetworkCredential(proxy.UserName, proxy.Password);
                }

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::CloudProxyInfo:WebProxy: " + webProxy.Address);
                return webProxy;
            }
        }
    }

    /// <summary>
    /// Checks a server certificate's chain against its certificate revocation lists, fetched through the given proxy.
    /// </summary>
    public class ServerCertificateValidator : IServerCertificateValidator
    {
        private readonly IHttpWebRequestFactory factory;

        public ServerCertificateValidator(IHttpWebRequestFactory factory)
        {
            this.factory = factory;
        }

        public bool HasCertificateBeenRevoked(X509Certificate certificateToCheck, IWebProxy webProxy)
        {
            // DefaultWebProxy is process-wide, so the finally block restores it even when Build
            // throws.
            var previousProxy = WebRequest.DefaultWebProxy;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "Begin::ServerCertificateValidator:HasCertificateBeenRevoked()");
                WebRequest.DefaultWebProxy = webProxy;
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    // EntireChain checks every certificate up to the root, not just the server's
                    // own.
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                    chain.Build(new X509Certificate2(certificateToCheck));
                    bool isRevoked = false;
                    // Only Revoked counts. An untrusted chain, or a revocation list that can't be
                    // fetched, still returns false.
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        if (status.Status == X509ChainStatusFlags.Revoked)
                        {
                            isRevoked = true;
                        }
                    }

                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "End::ServerCertificateValidator:HasCertificateBeenRevoked():" + isRevoked);
                    return isRevoked;
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = previousProxy;
            }
        }
    }

    public class HttpWebRequestFactory : IHttpWebRequestFactory
    {
        public IHttpWebRequestWrapper CreateRequest(Uri uri)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Debug, "HttpWebRequestFactory:CreateRequest():" + uri);
            // A URI that isn't http or https makes the cast throw InvalidCastException.
            return new HttpWebRequestWrapper { Request = (HttpWebRequest)WebRequest.Create(uri) };
        }
    }

    /// <summary>
    /// HttpWebRequest behind IHttpWebRequestWrapper.
    /// </summary>
    public class HttpWebRequestWrapper : IHttpWebRequestWrapper
    {
        public HttpWebRequest Request { get; set; }
        /// <summary>
        /// RequestUri stays the address given at creation, even after redirects.
        /// </summary>
        public Uri Uri => Request.RequestUri;
        public string Accept { get => Request.Accept; set => Request.Accept = value; }
        public string Method { get => Request.Method; set => Request.Method = value; }
        public IWebProxy Proxy { get => Request.Proxy; set => Request.Proxy = value; }
        public WebHeaderCollection Headers => Request.Headers;
        public long ContentLength { get => Request.ContentLength; set => Request.ContentLength = value; }
        public string ContentType { get => Request.ContentType; set => Request.ContentType = value; }
        public string UserAgent { get => Request.UserAgent; set => Request.UserAgent = value; }
        /// <summary>
        /// ServicePoint is shared by every request to the same host and port, so this setting
        /// changes them all.
        /// </summary>
        public bool Expect100Continue { get => Request.ServicePoint.Expect100Continue; set => Request.ServicePoint.Expect100Continue = value; }
        public Stream GetRequestStream() => Request.GetRequestStream();
        /// <summary>
        /// HttpWebRequest throws WebException for 4xx and 5xx replies; no wrapper is made then.
        /// </summary>
        public IHttpWebResponseWrapper GetResponse() => new HttpWebResponseWrapper((HttpWebResponse)Request.GetResponse());
    }

    public class HttpWebResponseWrapper : IHttpWebResponseWrapper
    {
        private readonly HttpWebResponse response;

        public HttpWebResponseWrapper(HttpWebResponse response)
        {
            this.response = response;
        }

        public HttpStatusCode StatusCode => response.StatusCode;
        public string ContentEncoding => response.ContentEncoding;
        public long ContentLength => response.ContentLength;
        public WebHeaderCollection Headers => response.Headers;
        public Version ProtocolVersion => response.ProtocolVersion;
        public string StatusDescription => response.StatusDescription;
        public Stream GetResponseStream() => response.GetResponseStream();
        /// <summary>
        /// Close releases the connection. Until it or the stream is closed, the connection stays
        /// held.
        /// </summary>
        public void Close() => response.Close();
    }
}
