using System;
using System.IO;
using System.Net;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    /// <summary>
    /// Concrete implementation of ICertificateChainWebRequest
    /// </summary>
    public class CertificateChainWebRequestCore : ICertificateChainWebRequest
    {
        /// <summary>
        /// This is 64 * 1024 * 1024 bytes (64 MiB). ContentBytes uses it as the read chunk size,
        /// not as a cap on the total length.
        /// </summary>
        private const long s_MaxWebRequestBufferSize = 67108864;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateChainWebRequestCore));

        /// <summary>
        /// Standard constructor
        /// </summary>
        public CertificateChainWebRequestCore()
        {            
        }

        #region ICertificateChainWebRequest Members

        /// <summary>
        /// Gets the content from a Uri, taking into account (Or Not) a Proxy
        /// </summary>
        /// <param name="uriTarget">Target Uri</param>
        /// <param name="proxy">The proxy, if not null</param>
        /// <returns></returns>
        public byte[] GetUriTargetContent(Uri uriTarget, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(uriTarget, "uriTarget");
            // Note that it is the caller's responsibility to make sure that the uri is a valid well connected
            // http endpoint
            byte[] retVal = null;            
            WebResponse response = null;
            try
            {
                // For a non-HTTP scheme such as file:, Create returns a different WebRequest type.
                // The method then returns null instead of throwing.
                HttpWebRequest request = WebRequest.Create(uriTarget) as HttpWebRequest;
                if (request == null)
                {
                    tracer.ErrorMsg("Could not typecast into HttpWebRequest");
                    return retVal;
                }

                // If there is a proxy in place, use it
                if (proxy != null)
                {
                    // Only WebProxy exposes an Address to log. Other IWebProxy implementations are
                    // still applied, just without the log line.
                    WebProxy webProxy = proxy as WebProxy;
                    if (webProxy != null)
                    {
                        tracer.InfoMsg("Using Proxy " + webProxy.Address + " to obtain certificate");    
                    }

                    // When no proxy is passed, the request keeps its default proxy setting.
                    request.Proxy = proxy;
                }

                // Response
                response = request.GetResponse();
                Stream contentStream = response.GetResponseStream();
                if (contentStream != null)
                {
                    // ContentBytes closes the response stream once it has been copied.
                    retVal = contentStream.ContentBytes(CertificateChainWebRequestCore.s_MaxWebRequestBufferSize);
                }
                else
                {
                    tracer.ErrorMsg("Error obtaining the response stream when reading from " + uriTarget.ToString());
                }
            }
            catch (WebException webException)
            {
                tracer.ErrorMsg("Error getting Certificate from Uri " + uriTarget.ToString(), webException);
                // The exception is rethrown with its stack intact, and the finally block still
                // closes the response.
                throw;
            }
            finally
            {
                if (response != null)
                {
                    // This runs on success, on a null result and on failure, releasing the
                    // underlying connection.
                    response.Close();
                }
            }

            return retVal;
        }

        #endregion
    }
}
