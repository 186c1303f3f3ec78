using System.IO;
using System.Net;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    /// <summary>
    /// This interface has methods that enables creation of http requests.
    /// </summary>
    public interface IHttpWebRequestFactory
    {
        /// <summary>
        /// Creates an instance of HttpWebRequest class.
        /// </summary>
        /// <param name="uri">URI to be used for creating the request.</param>
        IHttpWebRequestWrapper CreateRequest(System.Uri uri);
    }

    /// <summary>
    /// This interface has properties that are required for sending a basic http request.
    /// </summary>
    public interface IHttpWebRequestWrapper
    {
        /// <summary>
        /// Gets the URI, URL and Scheme of the request.
        /// </summary>
        System.Uri Uri { get; }

        /// <summary>
        /// Gets or sets the value of the accept HTTP header.
        /// </summary>
        string Accept { get; set; }

        /// <summary>
        /// Gets or sets the method used to send a request.
        /// </summary>
        string Method { get; set; }

        /// <summary>
        /// Gets or sets a proxy.
        /// </summary>
        IWebProxy Proxy { get; set; }

        /// <summary>
        /// Gets the collection of header name/value pairs associated with the request.
        /// </summary>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets or sets the content length of the data being sent.
        /// </summary>
        long ContentLength { get; set; }

        /// <summary>
        /// Gets or sets the media type of the request.
        /// </summary>
        string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the value of the User-agent HTTP header.
        /// </summary>
        string UserAgent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to send an Expect: 100-Continue header with the request.
        /// </summary>
        bool Expect100Continue { get; set;}

        /// <summary>
        /// Gets the internally wrapped HttpWebRequest object.
        /// </summary>
        System.Net.HttpWebRequest Request {get;set;}

        /// <summary>
        /// Returns a stream to write the contents of the request in.
        /// </summary>
        Stream GetRequestStream();

        /// <summary>
        /// Gets the response from the target resource.
        /// </summary>
        IHttpWebResponseWrapper GetResponse();
    }

    /// <summary>
    /// This interface has properties that are required for receiving a http response.
    /// </summary>
    public interface IHttpWebResponseWrapper
    {        
        /// <summary>
        /// Gets the status of the response.
        /// </summary>
        System.Net.HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Gets the encoding format of the response if any.
        /// </summary>        
        string ContentEncoding { get; }
        
        /// <summary>
        /// Gets the length of the response.
        /// </summary>
        long ContentLength { get; }

        /// <summary>
        /// Gets the collection of headers that were returned with the response.
        /// </summary>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets the version of the protocol that was used.
        /// </summary>
        System.Version ProtocolVersion { get; }

        /// <summary>
        /// Gets the status description.
        /// </summary>
        string StatusDescription { get; }

        /// <summary>
        /// Returns a stream from which the response can be read.
        /// </summary>
        Stream GetResponseStream();

        /// <summary>
        /// Closes the output http response.
        /// </summary>
        void Close();
    }
}
