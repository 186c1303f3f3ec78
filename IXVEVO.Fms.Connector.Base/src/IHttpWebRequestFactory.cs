/*
 * Produces IHttpWebRequestWrapper objects, either from a Uri or by wrapping an existing
 * HttpWebRequest.
 */
using System;
using System.Net;

using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IHttpWebRequestFactory
    {
        IHttpWebRequestWrapper CreateRequest(Uri uri);

        IHttpWebRequestWrapper CreateRequest(HttpWebRequest httpWebRequest);
    }
}
