using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;

namespace IXVEVO.Fms.Common.Http
{    
    /// <summary>
    /// This is a wrapper around Microsofts HttpListenerResponse that is easier for us to mock.  
    /// You should refactor your code to take IHttpListenerResponseWrapper instead of HttpListenerResponse.
    /// This class can be used to convert HttpListenerResponse to IHttpListenerResponseWrapper.  
    /// Warning: This wrapper does not wrap all the requried properties.  As needed add them to the wrapper and the interface.
    ///          You can also use this an example of how to create a wrapper for Microsoft's HttpWebResponse.
    /// </summary>        
    [ExcludeFromCodeCoverage]
    public class HttpListenerResponseWrapper : IHttpListenerResponseWrapper
    {
        #region Variables
        private HttpListenerResponse httpListenerResponse;
        #endregion

        #region Constructor
        /// <for>
        ///     <att name="usage">
        ///         Use this to convert HttpListenerResponse to IHttpListenerResponseWrapper.
        ///     </att>
        ///    </for>
        /// <summary>
        /// Warning this constructor does not fully wrap microsofts HttpListenerResponse.  
        /// you may need to add properties.
        /// </summary>
        /// <param name="httpListenerResponse">
        /// The http listener response.
        /// </param>
        public HttpListenerResponseWrapper(HttpListenerResponse httpListenerResponse)
        {
            // No null check, unlike the request wrapper; a null response fails only when a member
            // is first used.
            this.httpListenerResponse = httpListenerResponse;            
        }
        #endregion

        #region IHttpListenerResponseWrapper Members

        /// <summary>
        /// Returns HttpListenerResponse.ContentLength64
        /// </summary>
        public long ContentLength64
        {
            get
            {
                return this.httpListenerResponse.ContentLength64;
            }

            set
            {
                // Forwarded to the underlying response, so it must be set before the output stream
                // is written.
                this.httpListenerResponse.ContentLength64 = value;
            }
        }

        /// <summary>
        /// Returns HttpListenerResponse.Headers
        /// </summary>
        public NameValueCollection Headers
        {
            get
            {
                return this.httpListenerResponse.Headers;
            }
        }

        /// <summary>
        /// Returns HttpListenerResponse.OutputStream
        /// </summary>
        public Stream OutputStream
        {
            get
            {
                return this.httpListenerResponse.OutputStream;
            }
        }

        /// <summary>
        /// Returns HttpListenerResponse.ProtocolVersion
        /// </summary>
        public Version ProtocolVersion
        {
            get
            {
                return this.httpListenerResponse.ProtocolVersion;
            }

            set
            {
                this.httpListenerResponse.ProtocolVersion = value;
            }
        }

        /// <summary>
        /// Returns HttpListenerResponse.StatusCode
        /// </summary>
        public int StatusCode
        {
            get
            {
                return this.httpListenerResponse.StatusCode;
            }

            set
            {
                this.httpListenerResponse.StatusCode = value;
            }
        }

        /// <summary>
        /// Returns HttpListenerResponse.StatusDescription
        /// </summary>
        public string StatusDescription 
        {
            get 
            {
                return this.httpListenerResponse.StatusDescription;
            }

            set 
            {
                this.httpListenerResponse.StatusDescription = value;
            }
        }

        #endregion
    }
}
