/*
 * Runs the external HTTP endpoint as an OWIN self-hosted app on HttpListener, serving SignalR hubs
 * and the Web API controllers derived from BaseExternalController. StartAsync starts the host and
 * returns a task that ends only when Stop completes the shared TaskCompletionSource or startup
 * throws. Stop signals the shutdown object, disposes the host and completes that source. Dispose
 * calls Stop unless the status already reads Stopped. OnStartup wires container-based creation for
 * both controllers and hubs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web.Http;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.SDA;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin.Hosting;
using Owin;

namespace IXVEVO.Fms.Connector.Base.Web.External
{
    /// <summary>
    /// Connector module wrapper for OwinWebApp.
    /// </summary>
    public class WebApi : IConnectorModule
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(WebApi));

        private readonly IWebApiConfig apiConfig;
        private readonly IWebApiShutdown shutdown;

        /// <summary>
        /// Handle returned by WebApp.Start; disposing it stops the host.
        /// </summary>
        private IDisposable app;

        /// <summary>
        /// Completed by Stop or faulted by a failed start, and the task returned from StartAsync
        /// follows it. Set to null once Stop completes it.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionSource;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="apiConfig">Configuration object for WebAPI</param>
        /// <param name="shutdown">Shutdown object for handling stop operations.</param>
        public WebApi(IWebApiConfig apiConfig, IWebApiShutdown shutdown)
        {
            this.apiConfig = apiConfig;
            this.shutdown = shutdown;
            taskCompletionSource = new TaskCompletionSource<bool>("WebApi");
        }

        public ConnectorModuleStatus Status { get; private set; }

        /// <summary>
        /// Shut down and stop the web app.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Start the web app.
        /// Run initial start setup needed by web app module.
        /// </summary>
        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Starting;
            try
            {
                // If starting throws, the status becomes Stopped and the source is faulted, so the
                // returned task still finishes.
                app = Microsoft.Owin.Hosting.WebApp.Start(this.CreateStartOptions(), this.OnStartup);
                Status = ConnectorModuleStatus.Running;
            }
            catch (Exception e)
            {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.CriticalMsg("Exception thrown while starting External Web Api.", e);
                this.taskCompletionSource.SetException(e);
            }

            // The continuation runs on both completion and fault and doesn't read t. The returned
            // task therefore finishes normally even after a failed start, and the exception only
            // reaches the log.
            return this.taskCompletionSource.Task.ContinueWith(
                t =>
                {
                    Status = ConnectorModuleStatus.Stopped;
                    Tracer.InfoMsg("External WebApi Stopped.");
                });
        }

        /// <summary>
        /// Stop the web app gracefully.
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping External Web Api.");
            try
            {
                Status = ConnectorModuleStatus.Stopping;
                this.shutdown?.Stop();

                if (this.app != null)
                {
                    this.app.Dispose();
                    this.app = null;
                }

                if (this.taskCompletionSource != null)
                {
                    Task<bool> t = this.taskCompletionSource.Task;
                    // SetResult throws on a task that is already completed, including one faulted
                    // by a failed start, hence the completion check.
                    if ((t != null) && (t.IsCompleted == false))
                    {
                        this.taskCompletionSource.SetResult(true);
                        this.taskCompletionSource = null;
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("External WebApI experienced an error. We may not stop correctly.", e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Skips Stop once the status is Stopped, as set by a failed start or by the StartAsync
            // continuation.
            if (disposing && (Status != ConnectorModuleStatus.Stopped))
            {
                this.Stop();
            }
        }

        /// <summary>
        /// OWIN startup function called when app is started.
        /// </summary>
        /// <param name="appBuilder">AppBuilder.</param>
        protected void OnStartup(IAppBuilder appBuilder)
        {
            Guard.ArgumentNotNull(appBuilder, "appBuilder");

            var httpConfig = ResolverHelpers.CreateTypedConfiguration<BaseExternalController>();
            {
                // we want to DI controllers
                httpConfig.DependencyResolver = new DependencyResolver(this.apiConfig.Container);
                // Error responses carry no exception details.
                httpConfig.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Never;

                // Register the activator with SignalR to allow DI of hubs
                GlobalHost.DependencyResolver.Register(typeof(IHubActivator), () => new MainHubActivator(this.apiConfig.Container));

                // SignalR is mapped ahead of Web API in the pipeline, after the hub activator
                // above is registered, so hubs are built from the container.
                appBuilder.MapSignalR();

                GlobalHost.Configuration.MaxIncomingWebSocketMessageSize = null; // null for unlimited

                appBuilder.UseWebApi(httpConfig);
            }
        }

        /// <summary>
        /// A Local.txt file in the dynamic config directory switches the listener to plain http;
        /// otherwise it binds https. The '*' host binds every host name on the configured port.
        /// </summary>
        private string AddUrl()
        {
            if (File.Exists(DirectoryFinder.GetDynamicConfigDirectory("Local.txt")))
            {
                return $"http://*:{apiConfig.WebApiPort}";
            }
            return $"https://*:{apiConfig.WebApiPort}";
        }
        private StartOptions CreateStartOptions()
        {
            var options = new StartOptions
            {
                ServerFactory = "Microsoft.Owin.Host.HttpListener",
                Urls =
                {
                    this.AddUrl()
                }
            };
            return options;
        }
    }
}
