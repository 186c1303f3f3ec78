using System;
using System.Collections.Specialized;
using System.IO;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// Provides all the functions to handle http request
    /// This interface is mandatory to unit test the 
    /// Communication Manager - ReST Implementation ClientServiceNotificationListener service methods
    /// </summary>
    public interface IHttpListenerRequestWrapper
    {
        /// <summary>
        /// Gets the length of data being sent as part of this request
        /// </summary>
        long ContentLength64 { get; }

        /// <summary>
        /// Gets the headers included in this request
        /// </summary>
        NameValueCollection Headers { get; }

        /// <summary>
        /// Gets the HTTP action to take to request a resource
        /// </summary>
        string HttpMethod { get; }

        /// <summary>
        /// Gets a stream containing the contents of the data submitted in this request
        /// </summary>
        Stream InputStream { get; }

        /// <summary>
        /// Gets the HTTP protocol version associated with this request
        /// </summary>
        Version ProtocolVersion { get; }

        /// <summary>
        /// Gets or sets the URL requested by the client
        /// </summary>
        Uri Url { get; set; }
    }
}
