using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Security.Principal;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// This is a wrapper around Microsofts HttpListenerRequest that is easier for us to mock.  
    /// You should refactor your code to take IHttpListenerRequestWrapper instead of HttpListenerRequest.
    /// This class can be used to convert HttpListenerRequest to IHttpListenerRequestWrapper.  
    /// Warning: This wrapper does not wrap all the requried properties.  As needed add them to the wrapper and the interface.
    ///          You can also use this an example of how to create a wrapper for Microsoft's HttpWebResponse.
    /// </summary>    
    [ExcludeFromCodeCoverage]
    public class HttpListenerRequestWrapper : IHttpListenerRequestWrapper
    {
        #region Variables
        private HttpListenerRequest httpListenerRequest;
        #endregion

        #region Constructor
        /// <for>
        ///     <att name="usage">
        ///         Use this to convert HttpListenerRequest to IHttpListenerRequestWrapper.
        ///     </att>
        ///    </for>
        /// <summary>
        /// Warning this constructor does not fully wrap microsofts HttpListenerRequest.  
        /// you may need to add properties.
        /// </summary>
        /// <param name="httpListenerRequest">
        /// The http listener request.
        /// </param>
        /// <exception cref="ArgumentNullException">Must have an instance</exception>
        public HttpListenerRequestWrapper(HttpListenerRequest httpListenerRequest)
        {
            if (httpListenerRequest == null)
            {
                throw new ArgumentNullException("httpListenerRequest");
            }

            this.httpListenerRequest = httpListenerRequest;
            // Url is copied once at construction and is settable independently, so later changes
            // do not reach the wrapped request.
            this.Url = httpListenerRequest.Url;
        }
        #endregion

        #region IHttpListenerRequestWrapper Members

        /// <summary>
        /// Not implemented uses HttpListenerRequest.ContentLength64
        /// </summary>
        /// <exception cref="ArgumentException">Not Implemented.  Throws ArgumentException</exception>
        public long ContentLength64
        {
            get
            {
                return this.httpListenerRequest.ContentLength64;
            }

            // The setter exists only to satisfy the interface; any assignment throws.
            set
            {
                throw new ArgumentException("ContentLength64");
            }
        }

        /// <summary>
        /// Returns HttpListenerRequest.Headers
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                return this.httpListenerRequest.Headers;
            }
        }

        /// <summary>
        /// Not implemented uses HttpListenerRequest.HttpMethod
        /// </summary>
        /// <exception cref="ArgumentException">Not Implemented.  Throws ArgumentException</exception>
        public string HttpMethod
        {
            get
            {
                return this.httpListenerRequest.HttpMethod;
            }

            // Read-only in practice; setting throws ArgumentException.
            set
            {
                throw new ArgumentException("HttpMethod");                
            }
        }

        /// <summary>
        /// Returns HttpListenerRequest.InputStream
        /// </summary>
        public Stream InputStream
        {
            get
            {
                return this.httpListenerRequest.InputStream;
            }            
        }

        /// <summary>
        /// Returns HttpListenerRequest.ProtocolVersion
        /// </summary>
        public Version ProtocolVersion
        {
            get
            {
                return this.httpListenerRequest.ProtocolVersion;
            }
        }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>                
        public Uri Url
        {
            get;
            set;
        }        
        #endregion    
    }
}
