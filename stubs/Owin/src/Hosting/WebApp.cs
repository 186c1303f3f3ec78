// Stand-in for Microsoft.Owin.Hosting's WebApp and StartOptions (the Microsoft.Owin.Hosting library, which no registry
// serves that these parts can take): starts the HttpListener host on the given URLs.
namespace Microsoft.Owin.Hosting
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Owin.Builder;
    using Microsoft.Owin.Host.HttpListener;
    using global::Owin;

    public class StartOptions
    {
        /// <summary>The server to use; only "Microsoft.Owin.Host.HttpListener" (the default) is here.</summary>
        public string ServerFactory { get; set; }

        public IList<string> Urls { get; } = new List<string>();
    }

    public static class WebApp
    {
        private const string HttpListenerServer = "Microsoft.Owin.Host.HttpListener";

        /// <summary>
        /// Runs startup on a new builder whose Properties hold the server under the OwinHttpListener type name, then
        /// listens on options.Urls. Dispose the result to stop.
        /// </summary>
        public static IDisposable Start(StartOptions options, Action<IAppBuilder> startup)
        {
            if (options.ServerFactory != null && options.ServerFactory != HttpListenerServer)
            {
                throw new NotSupportedException("Unknown server factory " + options.ServerFactory);
            }

            var server = new OwinHttpListener();
            try
            {
                var builder = new AppBuilder();
                builder.Properties[typeof(OwinHttpListener).FullName] = server;
                startup(builder);
                server.Start(options.Urls, builder.Build());
                return server;
            }
            catch
            {
                server.Dispose();
                throw;
            }
        }
    }
}
