/*
 * Wraps one HttpListenerContext behind IContextProvider so that Dispatcher sees only the wrapper
 * interfaces, never the concrete listener types.
 */
using System.Net;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener
{
    public class HttpListenerContextProvider : IContextProvider
    {
        private readonly HttpListenerContext context;
        public HttpListenerContextProvider(HttpListenerContext httpListenerContext)
        {
            Guard.ArgumentNotNull(httpListenerContext, "httpListenerContext");
            context = httpListenerContext;
        }
        
        public IHttpListenerRequestWrapper Request
        {
            // Each read builds a new wrapper around the same underlying request, so callers read
            // it once and keep the result.
            get { return new HttpListenerRequestWrapper(context.Request); }
        }

        public IHttpListenerResponseWrapper Response
        {
            get { return new HttpListenerResponseWrapper(context.Response); }
        }

    }
}
