// Stand-in for the OWIN extension methods the parts call: Use (Microsoft.Owin), UseFileServer
// (Microsoft.Owin.StaticFiles) and UseWebApi (System.Web.Http.Owin), none of which a registry serves that these
// parts can take.
namespace Owin
{
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using Microsoft.Owin;
    using Microsoft.Owin.StaticFiles;

    public static class AppBuilderExtensions
    {
        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler)
        {
            return app.Use((object)handler);
        }

        /// <summary>Serves the files of options.FileSystem, with a default file for a directory.</summary>
        public static IAppBuilder UseFileServer(this IAppBuilder app, FileServerOptions options)
        {
            return app.Use(new Func<IOwinContext, Func<Task>, Task>(new FileServerMiddleware(options).Invoke));
        }

        /// <summary>Hands each request to Web API; a request that matches no route goes on to the next middleware.</summary>
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(new Func<IOwinContext, Func<Task>, Task>(new WebApiMiddleware(invoker).Invoke));
        }
    }
}
