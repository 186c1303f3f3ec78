namespace IXVEVO.Fms.Connector.Monitor.Web
{
    using System;
    using System.Web.Http;
    using System.Web.Http.Dispatcher;
    using Common.Diagnostic;
    using IXVEVO.Fms.Connector.Base;
    using IXVEVO.Fms.Connector.Base.Web;
    using IXVEVO.Fms.Connector.Base.Web.External;
    using Microsoft.Owin.Hosting;
    using Owin;

    /// <summary>
    /// Hosts the Monitor's Web API (the controllers derived from MonitorControllerBase, built
    /// from the container) on http://127.0.0.1:MonitorPort/, the port the Connector calls
    /// (MonitorPort of the Connector's configuration, 12361 by default).
    /// </summary>
    public class JamcMonitorWebApp : IJamcMonitorWebApp, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(JamcMonitorWebApp));

        private readonly IWebAppConfig appConfig;

        private readonly ICloudProxyData cloudProxyData;

        private IDisposable app;

        public JamcMonitorWebApp(IWebAppConfig appConfig, ICloudProxyData cloudProxyData)
        {
            this.appConfig = appConfig;
            this.cloudProxyData = cloudProxyData;
        }

        public void Start()
        {
            var options = new StartOptions { ServerFactory = "Microsoft.Owin.Host.HttpListener" };
            // Only the loopback address is bound, so only local processes reach the API.
            // HttpListener needs the trailing slash on the prefix.
            options.Urls.Add("http://127.0.0.1:" + this.cloudProxyData.MonitorPort + "/");

            Tracer.InfoMsg("Starting the monitor web API on {0}", null, options.Urls[0]);
            this.app = Microsoft.Owin.Hosting.WebApp.Start(options, this.OnStartup);
        }

        public void Stop()
        {
            Tracer.InfoMsg("Stopping the monitor web API.");
            // Calling Stop before Start, or twice, only traces, because app is null then.
            this.app?.Dispose();
            this.app = null;
        }

        public void Dispose()
        {
            this.Stop();
        }

        private void OnStartup(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();
            // Only controllers derived from MonitorControllerBase are found and routed, so other
            // controllers in the same assemblies stay off this host.
            config.Services.Replace(typeof(IHttpControllerTypeResolver), new TypedHttpControllerTypeResolver<MonitorControllerBase>());
            config.MapHttpAttributeRoutes(new TypedDirectRouteProvider<MonitorControllerBase>());
            config.DependencyResolver = new DependencyResolver(this.appConfig.Container);
            // Answers are JSON only.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            // Exception details are never sent to callers.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Never;
            appBuilder.UseWebApi(config);
        }
    }
}
