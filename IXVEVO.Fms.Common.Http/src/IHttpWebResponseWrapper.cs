/*
 * Abstraction over an HTTP response whose members match System.Net.HttpWebResponse. Instances
 * reach callers through IHttpWebRequestWrapper.GetResponse, and Close is the member for releasing
 * the response.
 */
using System;
using System.IO;
using System.Net;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Common.Http
{
    public interface IHttpWebResponseWrapper
    {
        HttpStatusCode StatusCode { get; }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Wrapped class method")]
        Stream GetResponseStream();

        String ContentEncoding { get; }

        long ContentLength { get; }

        WebHeaderCollection Headers { get; }

        Version ProtocolVersion { get; }

        String StatusDescription { get; }

        void Close();
    }
}
