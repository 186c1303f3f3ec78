// Stand-in for Microsoft.Owin's IOwinContext, IOwinRequest, IOwinResponse and IHeaderDictionary (the Microsoft.Owin
// library, which no registry serves that these parts can take), over one HttpListener request. The response is
// gathered here and written out by the host when the pipeline is done.
namespace Microsoft.Owin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    public interface IOwinContext
    {
        IOwinRequest Request { get; }

        IOwinResponse Response { get; }
    }

    public interface IOwinRequest
    {
        string Method { get; }

        Uri Uri { get; }

        /// <summary>The unescaped request path, "/" and up.</summary>
        string Path { get; set; }

        string QueryString { get; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }
    }

    public interface IOwinResponse
    {
        int StatusCode { get; set; }

        string ReasonPhrase { get; set; }

        IHeaderDictionary Headers { get; }

        Stream Body { get; }
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
    }

    internal class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    internal class OwinContext : IOwinContext
    {
        public OwinContext(HttpListenerRequest request)
        {
            this.Request = new OwinRequest(request);
            this.Response = new OwinResponse();
        }

        public IOwinRequest Request { get; }

        public IOwinResponse Response { get; }

        private class OwinRequest : IOwinRequest
        {
            public OwinRequest(HttpListenerRequest request)
            {
                this.Method = request.HttpMethod;
                this.Uri = request.Url;
                this.Path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                this.QueryString = request.Url.Query;
                foreach (string name in request.Headers.AllKeys)
                {
                    this.Headers[name] = request.Headers.GetValues(name);
                }

                this.Body = request.InputStream;
            }

            public string Method { get; }

            public Uri Uri { get; }

            public string Path { get; set; }

            public string QueryString { get; }

            public IHeaderDictionary Headers { get; } = new HeaderDictionary();

            public Stream Body { get; }
        }

        private class OwinResponse : IOwinResponse
        {
            public int StatusCode { get; set; } = 200;

            public string ReasonPhrase { get; set; }

            public IHeaderDictionary Headers { get; } = new HeaderDictionary();

            public Stream Body { get; } = new MemoryStream();
        }
    }
}
