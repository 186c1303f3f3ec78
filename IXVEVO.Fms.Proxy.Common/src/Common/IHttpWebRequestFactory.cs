/*
 * Builds an IHttpWebRequestWrapper from one of three sources: a URI, a byte array message, or an
 * existing HttpWebRequest.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Net;
    using IXVEVO.Fms.Common.Http;

    public interface IHttpWebRequestFactory
    {
        IHttpWebRequestWrapper CreateRequest(Uri uri);

        IHttpWebRequestWrapper CreateRequest(byte[] message);

        IHttpWebRequestWrapper CreateRequest(HttpWebRequest httpWebRequest);
    }
}
