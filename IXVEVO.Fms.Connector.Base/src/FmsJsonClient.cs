/*
 * Sends JSON requests to the configured FMS location through one shared HttpClient that is built
 * lazily and rebuilt when the location or the effective proxy changes. Every public call first
 * runs ConfigureClient under a lock, which re-reads the base address and proxy from the config,
 * recreates the client if needed, and refreshes the Basic authorization header. Requests pass
 * through Handler (path rewrite, optional audit logging, timing), then CompressionHandler (gzip
 * bodies), then an optional test handler, then the HttpClientHandler. Typed calls raise
 * FmsJsonClientException on a failure status and unwrap collection results from a Results
 * envelope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    // JSON HTTP communication with Fms/FMS
    public class FmsJsonClient : IFmsJsonClient, IDisposable
    {
        // JSON HTTP communication with Fms/FMS.
        // This class can not see proxy data.
        // Proxy data must be passed from outside.
        public FmsJsonClient(IFmsJsonClientConfig config, ICloudProxyData cloudProxyData, ICommunicationAuditLogger communicationLog) : this(config, cloudProxyData, communicationLog, null)
        {
        }

        /// <summary>
        /// testHandlerFunc is only invoked inside CreateClient, so each rebuilt client gets a fresh
        /// handler from it; the public constructor passes null, which leaves the test handler out
        /// of the pipeline.
        /// </summary>
        protected FmsJsonClient(IFmsJsonClientConfig config, ICloudProxyData cloudProxyData, ICommunicationAuditLogger communicationLog, Func<DelegatingHandler> testHandlerFunc)
        {
            // Only config is checked, yet Handler reads cloudProxyData on every request and
            // communicationLog whenever tracing is on, so callers are expected to pass both
            // non-null.
            Guard.ArgumentNotNull(config, nameof(config));

            this.config = config;
            this.cloudProxyData = cloudProxyData;
            this.communicationLog = communicationLog;
            this.testHandlerFunc = testHandlerFunc;

            Tracer.InfoMsg(@"Created FmsJsonClient.");
        }

        public Task<T> GetAsync<T>(string subpath)
        {
            ConfigureClient();
            return ParseResponseAsync<T>(Client.GetAsync(subpath));
        }

        /// <summary>
        /// The body is returned as raw bytes without JSON parsing and without going through
        /// ParseResponseAsync.
        /// </summary>
        public Task<byte[]> GetBytesFromJamApiAsync(string subpath)
        {
            ConfigureClient();
            return Client.GetByteArrayAsync(subpath);
        }

        /// <summary>
        /// The response is handed back as it is, without reading its body or checking its status
        /// here.
        /// </summary>
        public Task<HttpResponseMessage> PostAsync<T>(string subpath, T content)
        {
            ConfigureClient();
            return Client.PostAsJsonAsync(subpath, content);
        }

        public Task<TResponse> PostAsync<TRequest, TResponse>(string subpath, TRequest content)
        {
            ConfigureClient();
            return ParseResponseAsync<TResponse>(Client.PostAsJsonAsync(subpath, content));
        }

        public Task<HttpResponseMessage> PutAsync<T>(string subpath, T content)
        {
            ConfigureClient();
            return Client.PutAsJsonAsync(subpath, content);
        }

        public Task<TResponse> PutAsync<TRequest, TResponse>(string subpath, TRequest content)
        {
            ConfigureClient();
            return ParseResponseAsync<TResponse>(Client.PutAsJsonAsync(subpath, content));
        }

        /// <summary>
        /// Awaits the request, turns a failure status into FmsJsonClientException holding the
        /// status code, and otherwise deserializes the body with the default media type formatters.
        /// </summary>
        private static async Task<T> ParseResponseAsync<T>(Task<HttpResponseMessage> responseTask)
        {
            HttpResponseMessage response = await responseTask;

            if (!response.IsSuccessStatusCode)
            {
                var sc = response.StatusCode;
                throw new FmsJsonClientException(sc.ToString(), sc);
            }

            // Any T assignable to IEnumerable, such as int[], List<X> or string, is read from an
            // envelope object. For example, with T = int[] a body {"Results":[1,2]} yields [1,2],
            // and only that property is returned.
            if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
            {
                FmsJsonClientEnumerable<T> result = await response.Content.ReadAsAsync<FmsJsonClientEnumerable<T>>();
                return result.Results;
            }

            return await response.Content.ReadAsAsync<T>();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting Client to null after disposing it lets the next ConfigureClient call see that no
        /// client exists and build a new one.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing && Client != null)
            {
                Client.Dispose();
                Client = null;
                Tracer.InfoMsg(@"Disposed HttpClient.");
            }
        }

        /// <summary>
        /// Runs before every request. The lock serializes client rebuilds and authorization header
        /// writes across threads that call at the same time.
        /// </summary>
        protected virtual void ConfigureClient()
        {
            lock (createClientLockObj)
            {
                SetBaseAddress();
                SetWebProxy();

                // Client == null is tested first, so the two change checks, which dereference
                // Client and ClientHandler, only run once a client exists. Dispose(true) drops the
                // old client before CreateClient replaces it.
                if (Client == null || IsBaseAddressChanged || IsWebProxyChanged)
                {
                    Dispose(true);
                    CreateClient();
                }

                // This writes DefaultRequestHeaders only when the credential changes, since other
                // threads may already be sending with the client.
                SetAuth();
            }
        }

        protected virtual void CreateClient()
        {
            // CreatePipeline chains the handlers in array order with the first as the outermost.
            // Handler therefore sees and logs the uncompressed body, CompressionHandler then gzips
            // it, and any test handler sees the compressed request just before the
            // HttpClientHandler.
            var handlers = new List<DelegatingHandler>
                               {
                                   new Handler(config, cloudProxyData, communicationLog),
                                   new CompressionHandler(),
                               };

            if (testHandlerFunc != null)
            {
                TestHandler = testHandlerFunc();
                handlers.Add(TestHandler);
            }

            ClientHandler = new HttpClientHandler();

            if (webProxy != null)
            {
                ClientHandler.Proxy = webProxy;
            }
            else
            {
                // With no configured proxy, UseProxy is switched off so requests go direct instead
                // of picking up a system default proxy. ClientHandler.Proxy stays null, which
                // IsWebProxyChanged relies on.
                ClientHandler.UseProxy = false;
            }

            // Set decompression if it is supported.
            // SupportsAutomaticDecompression = true for full framework on
            // Windows, but false for self-hosting or Mono/Linux.
            if (ClientHandler.SupportsAutomaticDecompression)
            {
                ClientHandler.AutomaticDecompression = DecompressionMethods.None
                                                       | DecompressionMethods.GZip
                                                       | DecompressionMethods.Deflate;
            }

            Client = new HttpClientWrapper(HttpClientFactory.CreatePipeline(ClientHandler, handlers.ToArray()));

            // Setup standard headers.
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(JsonMediaTypeFormatter.DefaultMediaType.ToString()));
            // This sends "Connection: close", so each request uses a new connection that the
            // server closes after replying.
            Client.DefaultRequestHeaders.ConnectionClose = true;
            Client.BaseAddress = baseAddress;
            // A 200-second limit applies to each whole send, including the proxy, the TLS
            // handshake and the gzip step in the pipeline.
            Client.Timeout = TimeSpan.FromSeconds(200);

            Tracer.InfoMsg(@"Created HttpClient.");
        }

        #region Handler

        /// <summary>
        /// Outermost pipeline step. It keeps requests on the FMS location, optionally audit-logs
        /// the method, URI and body, and traces the status code and elapsed time.
        /// </summary>
        private class Handler : DelegatingHandler
        {
            private readonly IFmsJsonClientConfig config;
            private readonly ICloudProxyData cloudProxyData;
            private readonly ICommunicationAuditLogger communicationLog;

            public Handler(IFmsJsonClientConfig config, ICloudProxyData cloudProxyData, ICommunicationAuditLogger communicationLog)
            {
                this.config = config;
                this.cloudProxyData = cloudProxyData;
                this.communicationLog = communicationLog;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Ensure the base path is always set.
                Uri fmsUri = config.FmsLocation;
                // A request URI that does not already begin with the FmsLocation text is rebuilt
                // from FmsLocation, with the request's path appended to the FMS path. Scheme, host
                // and port always come from FmsLocation.
                if (!request.RequestUri.ToString().StartsWith(fmsUri.ToString()))
                {
                    var builder = new UriBuilder(fmsUri);
                    builder.Path = fmsUri.AbsolutePath + request.RequestUri.AbsolutePath;
                    request.RequestUri = builder.Uri;
                }

                // LogCommunications
                if (cloudProxyData.TraceOutgoingCommunications)
                {
                    string httpContent = null;
                    if (request.Content != null)
                    {
                        Tracer.DebugMsg("logging Http Communication for " + request.RequestUri);
                        // Reading the body as a string buffers it. The content is then replaced by
                        // a StringContent with the same text and content type, so the body passed
                        // on to CompressionHandler matches what was logged.
                        httpContent = await request.Content.ReadAsStringAsync();
                        var content = new StringContent(httpContent);
                        foreach (var header in request.Headers)
                        {
                            content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        content.Headers.ContentType = request.Content.Headers.ContentType;
                        request.Content = content;
                    }

                    // httpContent stays null for requests without a body, such as GETs, so only
                    // the method and URI are logged for them.
                    communicationLog.LogHttpCommunication("FmsJsonClient", request.RequestUri.ToString(), request.Method.ToString(), httpContent);
                }

                // The measured time covers everything below this handler: compression, the proxy
                // and the network, up to the point where the inner handlers return the response.
                Stopwatch stopWatch = Stopwatch.StartNew();
                var response = await base.SendAsync(request, cancellationToken);
                TimeSpan elapsed = stopWatch.Elapsed;
                var message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Received HTTP status code {0} ({1}) for {2} {3} in {4}.",
                    (int)response.StatusCode,
                    response.StatusCode,
                    request.Method,
                    request.RequestUri,
                    elapsed);
                Tracer.VerboseMsg(message);
                return response;
            }
        }

        #endregion Handler

        #region CompressionHandler

        /// <summary>
        /// Gzips every request body and marks it with Content-Encoding: gzip. Requests without
        /// content pass through unchanged.
        /// </summary>
        private class CompressionHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request != null)
                {
                    var content = request.Content;

                    if (content != null)
                    {
                        var memoryStream = new MemoryStream();
                        // Disposing the GZipStream writes its final block, so the compressed bytes
                        // are only complete after this block ends. leaveOpen true keeps
                        // memoryStream usable afterwards, and the original content is disposed
                        // once it has been copied.
                        using (content)
                        using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
                        {
                            // The copy completes before the stream is disposed.
                            await content.CopyToAsync(gZipStream);
                        }

                        // Rewinds the stream so that StreamContent sends the compressed bytes from
                        // the start.
                        memoryStream.Position = 0;

                        var streamContent = new StreamContent(memoryStream);
                        streamContent.Headers.ContentType = content.Headers.ContentType;
                        streamContent.Headers.ContentEncoding.Add("gzip");
                        request.Content = streamContent;
                    }
                }

                return await base.SendAsync(request, cancellationToken);
            }
        }

        #endregion CompressionHandler

        #region HttpClientWrapper

        /// <summary>
        /// HttpClient subclass whose two-argument SendAsync override raises FmsJsonClientException
        /// with the status code for a non-success response instead of returning it.
        /// </summary>
        private class HttpClientWrapper : HttpClient
        {
            public HttpClientWrapper(HttpMessageHandler handler) : base(handler)
            {
            }

            public override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    var sc = response.StatusCode;
                    throw new FmsJsonClientException(sc.ToString(), sc);
                }

                return response;
            }
        }

        #endregion HttpClientWrapper

        // Some test code need access to HttpClient.
        protected HttpClient Client { get; private set; }

        /// <summary>
        /// Innermost handler of the current client. IsWebProxyChanged compares its Proxy with the
        /// configured one.
        /// </summary>
        protected HttpClientHandler ClientHandler { get; private set; }

        /// <summary>
        /// The handler that testHandlerFunc created for the current client, or null when no factory
        /// was given.
        /// </summary>
        protected DelegatingHandler TestHandler { get; private set; }

        private readonly IFmsJsonClientConfig config;
        private readonly Func<DelegatingHandler> testHandlerFunc;
        /// <summary>
        /// Last base address read from the config, with a trailing '/' added. It is compared with
        /// Client.BaseAddress to detect a change.
        /// </summary>
        private Uri baseAddress;
        /// <summary>
        /// Last proxy read from the config; null means direct connections.
        /// </summary>
        private IWebProxy webProxy;
        private readonly ICloudProxyData cloudProxyData;
        private readonly ICommunicationAuditLogger communicationLog;

        private bool IsBaseAddressChanged
        {
            get
            {
                // Uri's != compares addresses by value, so a new Uri object with the same address
                // does not count as a change. A config that now returns null while the client
                // still has an address does count.
                bool ret = baseAddress != Client.BaseAddress;
                if (ret)
                {
                    Tracer.DebugMsg(@"FmsLocation changed.");
                }

                return ret;
            }
        }

        private void SetBaseAddress()
        {
            // Added a trailing slash if not present, or BaseAddress to client will fail later.
            // This messes up the App URL in the Admin Console.
            baseAddress = config?.FmsLocation;
            if (null != baseAddress && !baseAddress.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
            {
                var builder = new UriBuilder(baseAddress);
                builder.Path += "/";
                baseAddress = builder.Uri;
            }
        }

        /// <summary>
        /// Compares the effective routing for the client's base address rather than the proxy
        /// objects, so both the bypass decision and the proxy URI must match. With no proxy
        /// configured and UseProxy off, both sides are null and no change is reported. A new proxy
        /// object pointing at the same URI does not force a rebuild either.
        /// </summary>
        private bool IsWebProxyChanged
        {
            get
            {
                Uri clientBaseAddress = Client.BaseAddress;
                IWebProxy clientWebProxy = ClientHandler.Proxy;
                bool? webProxyIsBypassed = webProxy?.IsBypassed(clientBaseAddress);
                bool? clientWebProxyIsBypassed = clientWebProxy?.IsBypassed(clientBaseAddress);
                bool ret = webProxyIsBypassed != clientWebProxyIsBypassed
                            || webProxy?.GetProxy(clientBaseAddress) != clientWebProxy?.GetProxy(clientBaseAddress);

                if (ret)
                {
                    Tracer.DebugMsg(@"WebProxy changed.");
                }

                return ret;
            }
        }

        private void SetWebProxy()
        {
            webProxy = config.WebProxy;
        }

        // setup HTTP Basic authentication.
        private void SetAuth()
        {
            // When AuthKey is null, any existing header is cleared so that a client built earlier
            // stops sending the old credentials.
            if (config.AuthKey != null)
            {
                var scheme = AuthenticationSchemes.Basic.ToString();
                // The Basic credential is the Base64 of UTF-8 "Id:AuthKey". For example, Id "abc"
                // with key text "xyz" gives "YWJjOnh5eg==".
                var parameter = Convert.ToBase64String(Encoding.UTF8.GetBytes(config.Id + @":" + config.AuthKey));
                var value = new AuthenticationHeaderValue(scheme, parameter);
                // AuthenticationHeaderValue equality compares the scheme and the parameter, so an
                // unchanged credential leaves the header untouched.
                if (!value.Equals(Client.DefaultRequestHeaders.Authorization))
                {
                    Client.DefaultRequestHeaders.Authorization = value;
                }
            }
            else if (Client.DefaultRequestHeaders.Authorization != null)
            {
                Client.DefaultRequestHeaders.Authorization = null;
            }
        }

        /// <summary>
        /// Guards ConfigureClient only; Dispose(bool) takes no lock.
        /// </summary>
        private readonly object createClientLockObj = new object();
        private static readonly IXVEVO.Fms.Common.Diagnostic.ITracer Tracer = IXVEVO.Fms.Common.Diagnostic.InstrumentationFactory.CreateTracer(@"FmsJsonClient", typeof(FmsJsonClient));
    }

    /// <summary>
    /// Response envelope for collection types: the collection arrives in Results and is returned on
    /// its own.
    /// </summary>
    public class FmsJsonClientEnumerable<T>
    {
        public T Results { get; set; }
    }

    /// <summary>
    /// StatusCode keeps the HTTP status, and ParseResponseAsync sets the message to its enum name;
    /// for example, 404 gives "NotFound".
    /// </summary>
    public class FmsJsonClientException : Exception
    {
        public FmsJsonClientException(string message, HttpStatusCode statusCode) : base(message)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// Adapts ICloudProxyInfo to the client config. Each property reads info on every access, so
    /// changes there are picked up by the next ConfigureClient call.
    /// </summary>
    public class FmsJsonClientConfig : IFmsJsonClientConfig
    {
        public FmsJsonClientConfig(ICloudProxyInfo info)
        {
            this.info = info;
        }

        /// <summary>
        /// A new Uri is built on each read; a malformed location string throws UriFormatException
        /// here.
        /// </summary>
        public Uri FmsLocation => info.FmsLocation != null ? new Uri(info.FmsLocation) : null;

        public string Id => info.ConnectorGuid.ToString();

        /// <summary>
        /// AuthKey is the Base64 text of the raw key bytes. SetAuth then encodes "Id:AuthKey" in
        /// Base64 again for the header.
        /// </summary>
        public string AuthKey => info.AuthorizationKey != null ? Convert.ToBase64String(info.AuthorizationKey) : null;

        public IWebProxy WebProxy => info.WebProxy;

        private readonly ICloudProxyInfo info;
    }
}
