/*
 * Abstraction over an HTTP request whose members match System.Net.HttpWebRequest, so callers can
 * depend on this interface instead of the concrete class. GetResponse returns
 * IHttpWebResponseWrapper, so the two interfaces together cover one request and its response.
 * RequestUri has no setter; Create is the only member taking a Uri.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Common.Http
{
    public interface IHttpWebRequestWrapper
    {
        Uri RequestUri { get; }

        string Accept { get; set; }

        string Method { get; set; }

        IWebProxy Proxy { get; set; }

        WebHeaderCollection Headers { get; }

        long ContentLength { get; set; }

        String ContentType { get; set; }

        string UserAgent { get; set; }

        bool Expect100Continue { get; set; }

        bool KeepAlive { get; set; }

        DateTime IfModifiedSince { get; set; }

        /// <summary>
        /// The suppression keeps the HTTP header's standard spelling, Referer, as the member name.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Referer")]
        String Referer { get; set; }

        DecompressionMethods AutomaticDecompression { get; set; }

        /// <summary>
        /// Gets or sets the value of the Host header. 
        /// </summary>
        String Host { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Wrapped class method")]
        Stream GetRequestStream();

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Wrapped class method")]
        IHttpWebResponseWrapper GetResponse();

        void Create(Uri request);

        void Abort();
    }
}
