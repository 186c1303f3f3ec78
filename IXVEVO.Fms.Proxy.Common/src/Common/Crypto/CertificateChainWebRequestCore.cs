namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using System;
    using System.Net;

    /// <summary>
    /// A wrapper around the HttpWebRequest to make it testable. Only handles a small
    /// subset of what HttpWebRequest does
    /// </summary>
    public class CertificateChainWebRequestCore : ICertificateChainWebRequest
    {
        /// <summary>
        /// 1024 × 1024 × 64 = 67,108,864 bytes, which is passed to ContentBytes for every response.
        /// </summary>
        private const long s_MaxWebRequestBufferSize = 1024 * 1024 * 64; // 64 M

        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(CertificateChainWebRequestCore));

        /// <summary>
        /// Initializes a new instance of the <see cref="CertificateChainWebRequestCore" /> class.
        /// </summary>
        public CertificateChainWebRequestCore()
        {
        }

        /// <summary>
        /// Wraps up the HttpWebRequest standard actions to proveide Crl functionality
        /// </summary>
        /// <param name="uriTarget">The target URL to download content from</param>
        /// <param name="proxy">The .Net proxy that should be used when downloading the content</param>
        /// <returns>An array of bytes containing the content pulled from the website</returns>
        public byte[] GetUriTargetContent(Uri uriTarget, IWebProxy proxy)
        {
            Guard.ArgumentNotNull(uriTarget, "uriTarget");
            byte[] contentArray = null;
            try
            {
                // WebRequest.Create gives a non-HTTP request for schemes such as ftp or file.
                // Those return null here instead of throwing.
                var request = WebRequest.Create(uriTarget) as HttpWebRequest;

                if (request == null)
                {
                    tracer.ErrorMsg("Could not typecast into HttpWebRequest");
                    return contentArray;
                }

                WebProxy traceProxy;
                // With a null proxy, the request keeps its default proxy setting.
                if (proxy != null)
                {
                    // this is all to tracing out which proxy we are using currently
                    traceProxy = proxy as WebProxy;
                    // Only a concrete WebProxy exposes an address to trace. Other IWebProxy
                    // implementations are still used.
                    if (traceProxy != null)
                    {
                        tracer.InfoMsg("Using Proxy " + traceProxy.Address + " to obtain certificate");
                    }

                    request.Proxy = proxy;
                }

                // GetResponse throws WebException for non-success HTTP status codes, so error
                // pages never come back as content.
                var response = request.GetResponse();

                // see http://msdn.microsoft.com/en-us/library/system.net.webrequest.getresponse.aspx
                using (var stream = response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        contentArray = stream.ContentBytes(s_MaxWebRequestBufferSize);
                    }
                    else
                    {
                        tracer.ErrorMsg("Error obtaining the response stream when reading from " + uriTarget.ToString());
                    }
                }
            }
            catch (WebException e)
            {
                tracer.ErrorMsg("Error getting Certificate from Uri " + uriTarget.ToString(), e);
                // Rethrown unchanged because callers catch WebException, either moving on to the
                // next issuer URL or wrapping it for a CRL.
                throw;
            }

            return contentArray;
        }
    }
}
