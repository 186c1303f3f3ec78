/*
 * Hosts the connector's local web server on OWIN over HttpListener. StartAsync starts the host,
 * and OnStartup builds the Web API pipeline, the static file server and the request limits;
 * StartAsync also wires the API-key and extended-access callbacks into the filter attributes.
 * Startup is retried up to MaxAccepts times. The task StartAsync returns stays pending until Stop
 * completes the shared TaskCompletionSource, or until every attempt has failed, and its
 * continuation then marks the module Stopped. Stop and Dispose tear down the shutdown hook and the
 * host, and Dispose calls Stop only while the status is not Stopped.
 */
namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Web.Http.Dependencies;
    using System.Web.Http.Filters;
    using Common.Diagnostic;
    using External;
    using Filters;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.WebUI;
    using IXVEVO.Fms.Connector.WebUI.Filter;
    using Microsoft.Owin.Builder;
    using Microsoft.Owin.FileSystems;
    using Microsoft.Owin.Host.HttpListener;
    using Microsoft.Owin.StaticFiles;
    using Microsoft.Owin.StaticFiles.ContentTypes;
    using Newtonsoft.Json.Serialization;
    using Owin;
    using Swashbuckle.Application;

    /// <summary>
    /// Implements the connector module contract, so a host drives it through StartAsync, Stop and
    /// Status; Dispose forwards to Stop.
    /// </summary>
    public class WebApp : IConnectorModule, IDisposable
    {
        /// <summary>
        /// Tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(WebApp));

        /// <summary>
        /// Max number of requests per network. See https://msdn.microsoft.com/en-us/library/system.net.httplistener.setrequestprocessinglimits(v=vs.110).aspx
        /// for more information on this property and maxAccepts.
        /// </summary>
        public const int MaxRequests = 50;

        /// <summary>
        /// Max number of accepts per network. See https://msdn.microsoft.com/en-us/library/system.net.httplistener.setrequestprocessinglimits(v=vs.110).aspx
        /// for more information on this property and maxRequests.
        /// </summary>
        public const int MaxAccepts = 5;

        /// <summary>
        /// Max number of requests queued. See https://msdn.microsoft.com/en-us/library/zf37f935(v=vs.110).aspx for more information.
        /// </summary>
        public const int MaxRequestQueueLength = 50;

        /// <summary>
        /// Supplies the shared container, the listen URLs, the connector GUID and the hashed API
        /// key used by startup and by key validation.
        /// </summary>
        private readonly IWebAppConfig appConfig;

        /// <summary>
        /// Source of the extended-access flag consulted by ExtendedFMXCustomerSettingAccess.
        /// </summary>
        private readonly ICloudProxyData cloudProxyData;


        /// <summary>
        /// Disposable handle returned by the OWIN host, and disposing it shuts the host down. It is
        /// null before start, after a failed attempt and after Stop.
        /// </summary>
        private IDisposable app;
        /// <summary>
        /// Optional hook stopped after every failed start attempt and again in Stop; a null value
        /// is tolerated in both places.
        /// </summary>
        private readonly IWebAppShutdown shutdown;
        /// <summary>
        /// Completed by Stop or faulted after the last failed start, and the task StartAsync
        /// returns follows it; Stop sets this field to null once it has completed it.
        /// </summary>
        private TaskCompletionSource<bool> taskCompletionSource;

        /// <summary>
        /// No argument is checked here, and the task source is created once per instance with
        /// "WebApp" as its async state.
        /// </summary>
        public WebApp(IWebAppConfig appConfig, IWebAppShutdown shutdown, ICloudProxyData cloudProxyData)
        {
            this.appConfig = appConfig;
            this.shutdown = shutdown;
            this.cloudProxyData = cloudProxyData;
            this.taskCompletionSource = new TaskCompletionSource<bool>("WebApp");
        }

        public Task StartAsync()
        {
            this.Status = ConnectorModuleStatus.Starting;
            int tryCount = 0;
            Exception lastException = null;
            // Retries until the host is Running or MaxAccepts (5) attempts have failed; the same
            // constant also caps pending accepts in OnStartup. Example: four failures followed by
            // a success leave tryCount at 4 and Status at Running.
            while (this.Status != ConnectorModuleStatus.Running && tryCount < MaxAccepts)
            {
                try
                {
                    // Start invokes OnStartup on this instance to build the pipeline before it
                    // returns the host handle.
                    this.app = Microsoft.Owin.Hosting.WebApp.Start(CreateStartOptions(), this.OnStartup);

                    // These are static hooks, so the filter attributes call back into this
                    // instance; the most recently started WebApp answers all key and
                    // extended-access checks.
                    RequireApiKeyAttribute.ValidateApiKey = ValidateApiKey;
                    ExtendedFMXAttribute.CustomerSettingAccess = ExtendedFMXCustomerSettingAccess;

                    this.Status = ConnectorModuleStatus.Running;
                }
                catch (Exception ex)
                {
                    // On failure the shutdown hook is stopped and any partly started host is
                    // disposed and cleared, so the next attempt begins from a clean state.
                    this.Status = ConnectorModuleStatus.Starting;
                    if (this.shutdown != null)
                    {
                        this.shutdown.Stop();
                    }

                    if (this.app != null)
                    {
                        this.app.Dispose();
                        this.app = null;
                    }

                    Tracer.CriticalMsg("Exception thrown while starting Web UI.", ex);
                    lastException = ex;
                    tryCount++;
                }
            }

            // True only when every attempt failed; the source then faults with the last exception,
            // and the continuation below still runs and logs the stop.
            if (tryCount >= MaxAccepts)
            {
                Tracer.FatalMsg("Exception was thrown while starting the Web UI. The rest of JAMC might continue to operate normally but the UI will not work. Restarting JAMC could fix this problem.");
                this.Status = ConnectorModuleStatus.Stopped;
                this.taskCompletionSource.SetException(lastException);
            }

            // The continuation runs however the source ends, whether completed by Stop or faulted
            // above. It does not rethrow, so the returned task finishes normally even when startup
            // failed.
            return this.taskCompletionSource.Task.ContinueWith(
                t =>
                    {
                        this.Status = ConnectorModuleStatus.Stopped;
                        Tracer.InfoMsg("WebApp Stopped.");
                    });
        }

        /// <summary>
        /// The pipeline is built in order: Web API first, then the no-cache middleware and the
        /// static file server, so those later stages see only requests the Web API stage passes on.
        /// HttpListener limits are applied last.
        /// </summary>
        protected void OnStartup(IAppBuilder appBuilder)
        {
            Guard.ArgumentNotNull(appBuilder, "appBuilder");

            // The configuration stays alive with the running pipeline; it is not disposed here.
            var config = ResolverHelpers.CreateTypedConfiguration<BaseInternalController>();
            {
                //setup dependency resolver for web api using the container being shared between modules.
                config.DependencyResolver = new DependencyResolver(this.appConfig.Container);

                //Remove the xml formatter that the JackNet4WebApiExtension sets
                config.Formatters.Remove(config.Formatters.XmlFormatter);

                //Tell the jsonformatter to serialize with camel case.
                config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

                // Global filters run for every controller action, on top of attribute filters such
                // as RequireApiKey.
                config.Filters.Add(new StatusCodeExceptionFilter());

                config.Filters.Add(new TraceFailureFilter());
                config.Filters.Add(new EnumerableFilter());
                config.Filters.Add(new RequireAllowAccessAttributeFilter());
                config.Filters.Add(new CacheControlActionFilter());

                // Error responses never carry exception details.
                config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Never;

                // Swagger is not enabled when running on Mono.
                if (!OSPlatform.IsMono())
                {
                    EnableSwagger(config);
                }

                appBuilder.UseWebApi(config);
            }

            // Static files come from the WebUI FileSystem type.
            var fileServerOptions = new FileServerOptions
            {
                FileSystem = new FileSystem()
            };

            fileServerOptions.StaticFileOptions.ContentTypeProvider = CreateContentTypeProvider();

            // Registered before the file server, so every response passing through this point gets
            // Cache-Control: no-cache.
            appBuilder.Use(this.SetNoCacheHeader);       
            appBuilder.UseFileServer(fileServerOptions);

            // ** Applying request-processing limits to prevent DOS attack.

            // Sets the maximum number of simultaneous connections each network can have to handle incoming requests,
            // and the number of connection shutdowns per network per second.
            // See https://msdn.microsoft.com/en-us/library/system.net.httplistener.setrequestprocessinglimits(v=vs.110).aspx
            var owinHttpListener = (OwinHttpListener)appBuilder.Properties[typeof(OwinHttpListener).FullName];
            // The listener is read from the builder properties under its full type name; the cast
            // relies on the HttpListener server chosen in CreateStartOptions. This allows 5
            // pending accepts and 50 concurrent requests.
            Tracer.InfoMsg("SetRequestProcessingLimits MaxAccepts: {0} MaxRequests: {1}", null, MaxAccepts, MaxRequests);
            owinHttpListener.SetRequestProcessingLimits(MaxAccepts, MaxRequests);

            // Sets the maximum number of requests that can be simultaneously queued to be read from a connection
            // https://msdn.microsoft.com/en-us/library/zf37f935(v=vs.110).aspx
            Tracer.InfoMsg("SetRequestQueueLimit MaxRequestQueueLength: {0} ", null, MaxRequestQueueLength);
            // Caps queued requests at MaxRequestQueueLength (50).
            owinHttpListener.SetRequestQueueLimit(MaxRequestQueueLength);
        }

        /// <summary>
        /// OWIN middleware that adds the header and then calls the next component; being virtual, a
        /// subclass can replace it.
        /// </summary>
        protected virtual Task SetNoCacheHeader(Microsoft.Owin.IOwinContext context, Func<Task> nextFunc)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.ArgumentNotNull(nextFunc, "nextFunc");

            context.Response.Headers.Add("Cache-Control", new[] { "no-cache" });

            return nextFunc();
        }

        /// <summary>
        /// Each step checks for null before acting, and exceptions are logged rather than thrown.
        /// Completing the task source lets the StartAsync continuation set Stopped; a later call
        /// finds the source gone and leaves Status at Stopping.
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping WebApp.");
            try
            {
                this.Status = ConnectorModuleStatus.Stopping;
                if (this.shutdown != null)
                {
                    this.shutdown.Stop();
                }

                if (this.app != null)
                {
                    this.app.Dispose();
                    this.app = null;
                }

                if (this.taskCompletionSource != null && this.taskCompletionSource.Task != null && !this.taskCompletionSource.Task.IsCompleted)
                {
                    // Triggers the StartAsync continuation, which sets Status to Stopped.
                    this.taskCompletionSource.SetResult(true);
                    this.taskCompletionSource = null;
                }
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("WebApp experienced an error. We may not stop correctly.", ex);
            }
        }

        /// <summary>
        /// Written by StartAsync, Stop and the completion continuation, and read by Dispose.
        /// </summary>
        public ConnectorModuleStatus Status { get; private set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stop is skipped once the status is Stopped, for example after all start attempts
            // have failed or the continuation has run.
            if (disposing && this.Status != ConnectorModuleStatus.Stopped)
            {
                this.Stop();
            }
        }

        private Microsoft.Owin.Hosting.StartOptions CreateStartOptions()
        {
            // Specify the HttpListenerServer. If this is not specified, the library will throw an exception because, by default, Katana uses WebListener.
            Microsoft.Owin.Hosting.StartOptions startOptions = new Microsoft.Owin.Hosting.StartOptions()
            {
                ServerFactory = "Microsoft.Owin.Host.HttpListener"
            };

            if (OSPlatform.IsDocker())
            {
                Tracer.DebugMsg("OSPlatform.IsDocker() == true");
                foreach (string baseUrl in this.appConfig.BaseUrls)
                {
                    string dockerAccessibleUrl = baseUrl;
                    dockerAccessibleUrl = dockerAccessibleUrl.Replace("127.0.0.1", "*");
                    dockerAccessibleUrl = dockerAccessibleUrl.Replace("localhost", "*");
                    Tracer.DebugMsg("Listening on URL: {0}", null, dockerAccessibleUrl);
                    startOptions.Urls.Add(dockerAccessibleUrl);
                }
            }
            else
            {
                Tracer.DebugMsg("OSPlatform.IsDocker() == false");
                foreach (var baseUrl in this.appConfig.BaseUrls)
                {
                    Tracer.DebugMsg("Listening on URL: {0}", null, baseUrl);
                    startOptions.Urls.Add(baseUrl);
                }
            }

            return startOptions;
        }

        private static FileExtensionContentTypeProvider CreateContentTypeProvider()
        {
            // The collection initializer adds the .json to application/json entry to the
            // provider's Mappings dictionary.
            return new FileExtensionContentTypeProvider
            {
                Mappings =
                        {
                            { ".json", "application/json" }
                        }
            };
        }

        /// <summary>
        /// Any exception while configuring Swagger is logged as a warning and swallowed, so the API
        /// still starts without it.
        /// </summary>
        private static void EnableSwagger(HttpConfiguration config)
        {
            try
            {
                Tracer.DebugMsg("Attempting to enable Swagger");
                config.EnableSwagger(
                    c =>
                    {
                        // This task type is documented as a plain string schema instead of being
                        // reflected.
                        c.MapType<Task<EnumerableResults<DeviceResponse>>>(() => new Swashbuckle.Swagger.Schema() { type="string", format="null"});
                        c.SingleApiVersion("v1", "IXVEVO JetAdvantage Management Connector");
                        // XML documentation files are read from the application base directory.
                        c.IncludeXmlComments($@"{AppDomain.CurrentDomain.BaseDirectory}IXVEVO.Fms.Connector.Base.XML");
                        c.IncludeXmlComments($@"{AppDomain.CurrentDomain.BaseDirectory}IXVEVO.Fms.Connector.Ext.XML");
                    }).EnableSwaggerUi();

                Tracer.DebugMsg("Enabled Swagger");
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("Failed to enable Swagger.", ex);
            }
        }

        /// <summary>
        /// Used as a callback handler by the IXVEVO.Fms.Connector.WebUI.Filter.RequireApiKeyAttribute class
        /// </summary>
        /// <param name="apiKey">Api key from request header</param>
        /// <returns>true if given api key is valid; else false.</returns>
        private bool ValidateApiKey(string apiKey)
        {
            // The raw key is wrapped and then checked against the stored hash for this connector's
            // GUID. A malformed key or GUID surfacing as FormatException or ArgumentException
            // falls through to false, the same answer as a mismatch.
            try
            {
                var keyObject = new ProxyApiKey(apiKey);
                var cloudProxyGuid = Guid.Parse(this.appConfig.ConnectorGuid);
                var result = keyObject.MatchesHashedKey(this.appConfig.HashedApiKey, cloudProxyGuid);
                if (result == false)
                {
                    Tracer.InfoMsg("Received HTTP request with invalid API key.");
                }

                return result;
            }
            catch (FormatException)
            {
                // ignored
            }
            catch (ArgumentException)
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Used as a callback handler in IXVEVO.Fms.Connector.WebUI.Filter.ExtendedFMXAttribute.
        /// </summary>
        /// <returns>true if given customer has extended access enabled; else false</returns>
        private bool ExtendedFMXCustomerSettingAccess()
        {
            // The flag is read from cloudProxyData on each call rather than cached here.
            var val = this.cloudProxyData.IsExtendedFmx;
            if (val == false)
            {
                Tracer.InfoMsg("Received HTTP request without extended API enabled.");
            }

            return val;
        }
    }
}
