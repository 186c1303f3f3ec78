using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// This is a wrapper around Microsofts HttpWebRequest that is easier for us to mock.  
    /// You should refactor your code to take IHttpWebRequestWrapper instead of HttpWebRequest.
    /// You should also use HttpWebRequestWrapper to wrap HttpWebRequest from other object hierarchies like Soap Client stub code.
    /// This class can be used to convert HttpWebRequest to IHttpWebRequestWrapper.  
    /// Warning: This wrapper does not wrap all the requried properties.  As needed add them to the wrapper and the interface.
    ///          You can also use this an example of how to create a wrapper for Microsoft's HttpWebRequest.
    /// </summary>        
    [ExcludeFromCodeCoverage]
    public class HttpWebRequestWrapper : IHttpWebRequestWrapper
    {
        #region Variables
        private HttpWebRequest httpWebRequest;
        #endregion

        #region Constructor        
        /// <for>
        ///     <att name="usage">
        ///         Use this to convert HttpWebRequest to IHttpWebRequestWrapper.
        ///     </att>
        ///    </for>
        /// <summary>
        /// Constructs this instance using the uri specified.
        /// </summary>
        /// <param name="uri">The request to use for construction</param>
        public HttpWebRequestWrapper(Uri uri)
        {
            // Builds the request through WebRequest.Create; a non-HTTP scheme makes the cast in
            // Create throw.
            this.Create(uri);
        }

        /// <summary>
        /// Constructs a new HttpRequestWrapper from a byte array containing a valid HTTP request message, primarily for unit testing purposes.
        /// </summary>
        public HttpWebRequestWrapper(byte[] message) 
        {
            // FromBytes is called from this constructor.
            this.FromBytes(message);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWebRequestWrapper"/> class.
        /// </summary>
        /// <param name="httpWebRequest">
        /// Warning this constructor does not fully wrap microsofts HttpWebRequest.  
        /// you may need to add properties.
        /// </param>
        public HttpWebRequestWrapper(HttpWebRequest httpWebRequest)
        {
            // No null check; a null request fails on first member access.
            this.httpWebRequest = httpWebRequest;
        }
        #endregion

        #region IHttpWebRequestWrapper Members

        /// <summary>
        /// Returns the original request uri
        /// </summary>
        public Uri RequestUri
        {
            get { return httpWebRequest.RequestUri; }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.Accept
        /// </summary>
        public string Accept
        {
            get
            {
                return this.httpWebRequest.Accept;
            }

            set
            {
                httpWebRequest.Accept = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.Method
        /// </summary>
        public string Method
        {
            get
            {
                return this.httpWebRequest.Method;
            }

            set
            {
                httpWebRequest.Method = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.Proxy
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return this.httpWebRequest.Proxy;
            }

            set
            {
                httpWebRequest.Proxy = value;
            }
        }

        /// <summary>
        /// Returns HttpWebRequest.Headers
        /// </summary>
        public WebHeaderCollection Headers
        {
            get
            {
                return this.httpWebRequest.Headers;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.ContentLength
        /// </summary>
        public long ContentLength
        {
            get
            {
                return this.httpWebRequest.ContentLength;
            }

            set
            {
                httpWebRequest.ContentLength = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.ContentType
        /// </summary>
        public string ContentType
        {
            get
            {
                return this.httpWebRequest.ContentType;
            }

            set
            {
                httpWebRequest.ContentType = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.UserAgent
        /// </summary>
        public string UserAgent
        {
            get
            {
                return this.httpWebRequest.UserAgent;
            }

            set
            {
                httpWebRequest.UserAgent = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [expect100 continue].
        /// </summary>        
        public bool Expect100Continue
        {
            get
            {
                // This reads and writes the shared service point, so it affects every request to
                // the same host, not only this one.
                return httpWebRequest.ServicePoint.Expect100Continue;
            }

            set
            {
                httpWebRequest.ServicePoint.Expect100Continue = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.KeepAlive
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                return this.httpWebRequest.KeepAlive;
            }

            set
            {
                httpWebRequest.KeepAlive = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.IfModifiedSince
        /// </summary>
        public DateTime IfModifiedSince
        {
            get
            {
                return this.httpWebRequest.IfModifiedSince;
            }

            set
            {
                httpWebRequest.IfModifiedSince = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.Referer
        /// </summary>
        public string Referer
        {
            get
            {
                return this.httpWebRequest.Referer;
            }

            set
            {
                httpWebRequest.Referer = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.AutomaticDecompression
        /// </summary>
        public DecompressionMethods AutomaticDecompression
        {
            get
            {
                return this.httpWebRequest.AutomaticDecompression;
            }

            set
            {
                httpWebRequest.AutomaticDecompression = value;
            }
        }

        /// <summary>
        /// Returns/Sets HttpWebRequest.Host
        /// </summary>
        public string Host
        {
            get
            {
                return this.httpWebRequest.Host;
            }

            set
            {
                httpWebRequest.Host = value;
            }
        }

        /// <summary>
        /// Returns HttpWebRequest.GetRequestStream()
        /// </summary>
        public Stream GetRequestStream()
        {
            return httpWebRequest.GetRequestStream();
        }

        /// <summary>
        /// Returns HttpWebRequest.GetResponse()
        /// </summary>
        public IHttpWebResponseWrapper GetResponse()
        {
            IHttpWebResponseWrapper webResponse = null;            
            try
            {
                webResponse = new HttpWebResponseWrapper(httpWebRequest.GetResponse());
            }
            catch (WebException ex)
            {
                // In the event that an error status is returned by the server, the ProtocolError status will be thrown as a WebResponse. 
                // You can still retrieve the WebResponse object from the exception, so check if this is the case and return the object if
                // it isn't null. 
                if (ex.Response != null)
                {
                    // A server error status still yields a response object, so callers must check
                    // StatusCode rather than rely on an exception.
                    webResponse = new HttpWebResponseWrapper(ex.Response);
                }
                else
                {
                    // without a non-null response the caller will throw a NullReferenceException - instead,
                    // throw the WebException that they lose otherwise
                    throw;
                }             
            }

            return webResponse;
        }

        /// <summary>
        /// Creates the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public void Create(Uri request)
        {
            // Replaces any request this wrapper already held.
            httpWebRequest = (HttpWebRequest)WebRequest.Create(request);        
        }

        /// <summary>
        /// Aborts this instance.
        /// </summary>
        public void Abort()
        {
            this.httpWebRequest.Abort();
        }
        #endregion
    }
}
