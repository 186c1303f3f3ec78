using System;
using System.IO;
using System.Net;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Provides all the functions to send back http reponse
    /// This interface is mandatory to unit test the 
    /// Communication Manager - ReST Implementation ClientServiceNotificationListener service methods
    /// </summary>
    public interface IHttpListenerResponseWrapper
    {
        /// <summary>
        /// Gets or sets the value of the Content-Length to send back in the response header
        /// </summary>
        long ContentLength64 { get; set; }

        /// <summary>
        /// Gets or sets the collection of header name/value pairs returned by the server
        /// </summary>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets a stream to which response data can be written
        /// </summary>
        Stream OutputStream { get; }

        /// <summary>
        /// Gets or sets the version of the HTTP protocol to use for the response
        /// </summary>
        Version ProtocolVersion { get; set; }

        /// <summary>
        /// Gets or sets the value of the HTTP status code returned to the client
        /// </summary>
        int StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the descriptive text associated with the HTTP status code returned to the client
        /// </summary>
        string StatusDescription { get; set; }
    }
}
