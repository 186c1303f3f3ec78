using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Common.Http
{
    /// <summary>
    /// This is a wrapper around Microsofts HttpWebResponse that is easier for us to mock.  
    /// You should refactor your code to take IHttpWebResponseWrapper instead of HttpWebResponse.
    /// You should also use HttpWebResponseWrapper to wrap HttpWebResponse from other object hierarchies like Soap Client stub code.
    /// This class can be used to convert HttpWebResponse to IHttpWebResponseWrapper.  
    /// Warning: This wrapper does not wrap all the requried properties.  As needed add them to the wrapper and the interface.
    ///          You can also use this an example of how to create a wrapper for Microsoft's HttpWebResponse.
    /// </summary>    
    [ExcludeFromCodeCoverage]
    public class HttpWebResponseWrapper : IHttpWebResponseWrapper
    {
        #region Variables
        private HttpWebResponse httpWebResponse;
        #endregion

        #region Constructor        
        /// <for>
        ///     <att name="usage">
        ///         Use this to convert HttpWebResponse to IHttpWebResponseWrapper.
        ///     </att>
        ///    </for>
        /// <summary>
        /// Initializes a new instance of the <see cref="HttpWebResponseWrapper"/> class.
        /// </summary>
        /// <param name="response">
        /// Construct with your common web response.
        /// </param>
        public HttpWebResponseWrapper(WebResponse response) 
        {
            // The as cast yields null for a non-HTTP response, and every member then throws on
            // first use.
            httpWebResponse = response as HttpWebResponse;
        }
        #endregion

        #region IHttpWebResponseWrapper Members

        /// <summary>
        /// Returns HttpWebResponse.StatusCode
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return this.httpWebResponse.StatusCode;
            }
        }

        /// <summary>
        /// Returns HttpWebResponse.GetResponseStream()
        /// </summary>
        public Stream GetResponseStream()
        {
            return httpWebResponse.GetResponseStream();
        }

        /// <summary>
        /// Returns HttpWebResponse.ContentEncoding
        /// </summary>
        public string ContentEncoding
        {
            get
            {
                return httpWebResponse.ContentEncoding;
            }
        }

        /// <summary>
        /// Returns HttpWebResponse.ContentLength
        /// </summary>
        public long ContentLength
        {
            get
            {
                return httpWebResponse.ContentLength;
            }
        }

        /// <summary>
        /// Returns HttpWebResponse.Headers
        /// </summary>
        public WebHeaderCollection Headers
        {
            get
            {
                return httpWebResponse.Headers;
            }
        }

        /// <summary>
        /// Returns HttpWebResponse.ProtocolVerison
        /// </summary>
        public Version ProtocolVersion
        {
            get
            {
                return httpWebResponse.ProtocolVersion;
            }
        }

        /// <summary>
        /// Returns HttpWebResponse.StatusDescription
        /// </summary>
        public string StatusDescription 
        {
            get
            {
                return httpWebResponse.StatusDescription;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Releases the connection; the response stream cannot be read after this.
            httpWebResponse.Close();
        }
        #endregion
    }
}
