/*
 * Wraps HttpWebRequests behind the IHttpWebRequestWrapper interface, either by building a new
 * request for a URI or by adopting an existing HttpWebRequest.
 */
using System;
using System.Net;
using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Connector.Base
{
    public partial class HttpWebRequestFactory : IHttpWebRequestFactory
    {
        public IHttpWebRequestWrapper CreateRequest(Uri uri)
        {
            var request = new HttpWebRequestWrapper(uri);

            return request;
        }

        public IHttpWebRequestWrapper CreateRequest(HttpWebRequest httpWebRequest)
        {
            var request = new HttpWebRequestWrapper(httpWebRequest);

            return request;
        }
    }
}
