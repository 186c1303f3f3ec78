#define CODE_ANALYSIS
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.MefContract;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.Common.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
namespace IXVEVO.Fms.Proxy.ServerComm
{
    public class ServerHttpRequest : IServerHttpRequest
    {
        private const string componentName = "IXVEVO.Fms.Proxy.ServerComm.ServerHttpRequest";

        private IHttpWebRequestFactory httpWebRequestFactory;

        private ICloudProxyInfo cpInfo;
        private ICloudProxyAuditLogger log;


        public ServerHttpRequest()
            : this(new HttpWebRequestFactory(), new CloudProxyInfo(ConfigFile.Instance), new CloudProxyAuditLogger())
        {
        }

        public ServerHttpRequest(IHttpWebRequestFactory factory, ICloudProxyInfo cpInfo, ICloudProxyAuditLogger log)
        {
            this.httpWebRequestFactory = factory;
            this.cpInfo = cpInfo;
            this.log = log;
        }

        public IHttpWebResponseWrapper SendRequest(string address, string method)
        {
            return this.SendRequest(address, null, null, Encoding.UTF8, method);
        }
        public IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, string method)
        {
            return this.SendRequest(address, payload, contentType, Encoding.UTF8, method);
        }

        public IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, Encoding encoding, string method)
        {
			// The password is the stored key as Base64 text. It is null when no key is stored, for
			// example after a 401 reply has cleared it.
			string user = cpInfo.ProxyId.ToString();
            string password = cpInfo.AuthorizationKey != null
                ? Convert.ToBase64String(cpInfo.AuthorizationKey)
                : null;

            return this.SendRequest(address, payload, contentType, encoding, method, user, password);
        }
        public IHttpWebResponseWrapper SendRequestCompressed(string address, string payload, string contentType, Encoding encoding, string method)
        {
            string user = cpInfo.ProxyId.ToString();
            string password = cpInfo.AuthorizationKey != null
                ? Convert.ToBase64String(cpInfo.AuthorizationKey)
                : null;

            return this.SendRequestCompressed(address, payload, contentType, encoding, method, user, password);
        }

        /// <summary>
        /// Throws when encoding or method is null. A null address, or one that is not a valid URI,
        /// returns null; a failure reported by the server comes back as a response.
        /// </summary>
        public IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, Encoding encoding, string method, string user, string password)
        {

            // Remarks: For requests over SSL, the request connection is tunneled through an SSL stream using an HTTP CONNECT to 
            // the proxy server. If using a proxy for SSL connections, "https" must be specified in the address, not "http".
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // if no proxy is configured, a direct web proxy is used, that bypasses the default proxy server addresses
            IWebProxy proxy = cpInfo.WebProxy;
            Uri addressUri = null;
            try
            {
                // A null or malformed address returns null instead of throwing, so callers must
                // check for a null response.
                addressUri = new Uri(address);
            }
            catch (ArgumentNullException) // null address 
            {
			    // invalid address
                return null;
            }
            catch (UriFormatException) //invalid address
            {
			    // invalid address
                return null;
            }

            IHttpWebRequestWrapper httpRequest = this.httpWebRequestFactory.CreateRequest(addressUri);
            httpRequest.Method = method;
            httpRequest.Proxy = proxy;

            // With a null or empty password no Authorization header is added, and the request goes
            // out unauthenticated.
            if (!(string.IsNullOrEmpty(password)))
            {
                ServerHttpRequest.SetCredentials(httpRequest, user, password);
            }

            log.LogInfo(componentName, "Sending request to " + address);

            if (!(string.IsNullOrEmpty(payload)))
            {
                httpRequest.ContentType = contentType;

                byte[] postData = encoding.GetBytes(payload);
                // ContentLength must equal the encoded byte count, not the string length, and must
                // be set before GetRequestStream is called.
                httpRequest.ContentLength = (long)postData.Length;

                using (Stream requestStream = httpRequest.GetRequestStream())
                {
                    requestStream.Write(postData, 0, postData.Length);
                }
            }
            else if (!(string.IsNullOrEmpty(contentType)) && method.Equals("GET", StringComparison.OrdinalIgnoreCase))
            {
                // GET requests don't have payload. For GET, we are taking the contentType as an out of band
                // addition to communicate what exactly we are requesting in the GET request
                httpRequest.Accept = contentType;
            }


            IHttpWebResponseWrapper response;
            try
            {
                response = httpRequest.GetResponse();
                // Clearing the stored key means later calls through the overloads that read cpInfo
                // send no Authorization header, because an empty password skips SetCredentials.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Client does not have authority to make request, so invalidate authorization key
                    cpInfo.AuthorizationKey = null;
                }

                return response;
            }
            catch (WebException webEx)
            {
                // Server errors come back as a WebException; wrapping its Response turns them into
                // a normal response for the caller. Timeouts and unreachable hosts have no
                // response, so the wrapper holds null. The 401 check above does not run on this
                // path.
                return new HttpWebResponseWrapper(webEx.Response);
            }
        }


        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times",
                         Justification = "We need the object in both using statements")]
        public IHttpWebResponseWrapper SendRequestCompressed(string address, string payload, string contentType, Encoding encoding, string method, string user, string password)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            // if no proxy is configured, a direct web proxy is used, that bypasses the default proxy server addresses
            var proxy = cpInfo.WebProxy;
            Uri addressUri = null;
            try
            {
                addressUri = new Uri(address);
            }
            catch (ArgumentNullException) // null address 
            {
			    // invalid address
                return null;
            }
            catch (UriFormatException) //invalid address
            {
			    // invalid address
                return null;
            }

            IHttpWebRequestWrapper httpRequest = this.httpWebRequestFactory.CreateRequest(addressUri);
            httpRequest.Method = method;
            httpRequest.Proxy = proxy;

			if (!(string.IsNullOrEmpty(password)))
            {
                ServerHttpRequest.SetCredentials(httpRequest, user, password);
            }

            log.LogInfo(componentName, "Sending request to " + address);

            if (!(string.IsNullOrEmpty(payload)))
            {
                httpRequest.ContentType = contentType;
                // The server may send a compressed reply; the request decompresses it before the
                // caller reads it.
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // No ContentLength is set because the compressed size is not known in advance. The
                // body is gzip-compressed, so the Content-Encoding header must match it.
                httpRequest.Headers[HttpRequestHeader.ContentEncoding] = "gzip";

                byte[] data = encoding.GetBytes(payload);

                using (Stream requestStream = httpRequest.GetRequestStream())
                {
                    // The final argument leaves the request stream open after the GZipStream is
                    // disposed, so the outer using statement can still dispose it. The gzip
                    // trailer is written only when zipStream is disposed, so the body is complete
                    // only after this block ends.
                    using (GZipStream zipStream = new GZipStream(requestStream, CompressionMode.Compress, true))
                    {
                        // zip the data as it is sent to the server
                        zipStream.Write(data, 0, data.Length);
                    }
                }
            }
            else if (!(string.IsNullOrEmpty(contentType)) && method.Equals("GET", StringComparison.OrdinalIgnoreCase))
            {
                // GET requests don't have payload. For GET, we are taking the contentType as an out of band
                // addition to communicate what exactly we are requesting in the GET request
                httpRequest.Accept = contentType;
            }

            IHttpWebResponseWrapper response;
            try
            {
                response = httpRequest.GetResponse();
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Client does not have authority to make request, so invalidate authorization key
                    cpInfo.AuthorizationKey = null;
                }

                return response;
            }
            catch (WebException webEx)
            {
                return new HttpWebResponseWrapper(webEx.Response);
            }
        }

        private static void SetCredentials(IHttpWebRequestWrapper httpRequest, string username, string password)
        {
            // String formatted as username:password
            string formatted = username + ":" + password;

            byte[] encodedBytes = new byte[formatted.Length];
            // The byte count comes from UTF-8, so non-ASCII characters take more than one byte;
            // the array allocated on the line above is replaced here.
            encodedBytes = System.Text.Encoding.UTF8.GetBytes(formatted);

            formatted = Convert.ToBase64String(encodedBytes);
            formatted = "Basic " + formatted;

            httpRequest.Headers.Add(HttpRequestHeader.Authorization, formatted);
        }
    }
}
