/*
 * Hosts the cloud proxy as a Windows service. On start it parses the registration key and cloud
 * location from an installer file name on the command line, and stores whichever it found in the
 * shared config. It then builds a fresh dependency-injection container, resolves ICloudProxy from
 * it and starts the proxy. On stop it stops the proxy, cancels discovery except on Mono, and
 * disposes the container, so each start must be matched by one stop.
 */
namespace IXVEVO.Fms.Proxy.Service
{
    using System;
    using System.Configuration.Install;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.ServiceProcess;
    using IXVEVO.Fms.Common.DependencyInjection;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Proxy.Common;
    using IXVEVO.Fms.Proxy.DependencyInjection;    
    using IXVEVO.IndependentDiscovery;
    using log4net;
    using log4net.Config;

    public class CloudProxyService : ServiceBase
    {
        private readonly string CloudProxyServiceThreadName = "ProxyService";

        /// <summary>
        /// Created in OnStart, then disposed and cleared in OnStop, so it is null before the first
        /// start and after each stop.
        /// </summary>
        private IContainer container = null;

        /// <summary>
        /// The cloudProxy instance.
        /// </summary>
        private ICloudProxy cloudProxy;

        /// <summary>
        /// The class specific tracer instance.
        /// </summary>
        private static ITracer tracer;

        /// <summary>
        /// The fms location.
        /// </summary>
        private Uri fmsLocationUri;

        /// <summary>
        /// The _config.
        /// </summary>
        private IConfigFile config;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The _registration key
        /// </summary>
        private Guid registrationKey = Guid.Empty;

        /// <summary>
        /// The log4net global properties are set before XmlConfigurator.Configure reads the
        /// configuration, so appenders can build their file paths from them. The tracer is created
        /// only after that. The static parser also uses this tracer, so a service must be
        /// constructed before the parser runs.
        /// </summary>
        public CloudProxyService(IConfigFile config)
        {
            // Set context properties so tracing files are written to the correct location.
            GlobalContext.Properties["DynamicTracingPath"] = DirectoryFinder.GetDynamicTracingDirectory(null);
            GlobalContext.Properties["DynamicAuditPath"] = DirectoryFinder.GetDynamicAuditDirectory(null);
            GlobalContext.Properties["DynamicCachePath"] = DirectoryFinder.GetDynamicCacheDirectory(null);
            GlobalContext.Properties["DirectorySeparatorChar"] = Path.DirectorySeparatorChar;
            XmlConfigurator.Configure();
            tracer = InstrumentationFactory.CreateTracer(typeof(CloudProxyService));

            this.InitializeComponent();
            this.config = config;
            tracer.DebugMsg("CloudProxyService Ctor");
        }

        /// <summary>The registration key.</summary>
        protected Guid RegistrationKey
        {
            // Stays Guid.Empty until OnStart parses a key. Guid.TryParse also writes Guid.Empty
            // when the key in the file name does not parse.
            get
            {
                return this.registrationKey;
            }
        }

        protected Uri FmsLocationUri
        {
            // Null until OnStart finds a location code. A failed lookup also leaves null here,
            // because the ref parameter is written before it is checked.
            get
            {
                return this.fmsLocationUri;
            }
        }

        /// <summary>The registration key and fms location from args.</summary>
        /// <param name="args">The args.</param>
        /// <param name="registrationKey">The registration key.</param>
        /// <param name="setRegistrationKey">The set registration key.</param>
        /// <param name="fmsLocationUri">The fms location.</param>
        /// <param name="setFmsLocation">The set fms location.</param>
        private static void GetRegistrationKeyAndFmsLocationFromArgs(
            string[] args, ref Guid registrationKey, ref bool setRegistrationKey, ref Uri fmsLocationUri, ref bool setFmsLocation)
        {
            tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() Enter.");

            // When the host passes no arguments, the process command line is used instead; its
            // first element is the executable path.
            if (args == null || args.Length == 0)
            {
                tracer.WarningMsg("Command line args not found. Trying Environment.GetCommandLineArgs().");

                // Main(args) is not getting passed the Environment.CommandLine
                // Instead the service will have to fall back on Environment.CommandLine
                // this could be because we are hosting the service instead of launching it directly
                args = Environment.GetCommandLineArgs();
            }

            if (args != null && args.Length > 0)
            {
                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found cmd line args.");

                for (int i = 0; i < args.Length; i++)
                {
                    // The switch is matched by prefix, ignoring case. The file name itself is
                    // taken from the next argument.
                    if (args[i] != null && args[i].StartsWith("/installerfilename", StringComparison.CurrentCultureIgnoreCase))
                    {
                        tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found /installerfilename argument.");

                        if (i + 1 < args.Length && args[i + 1] != null)
                        {  
                            tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found HP_JAMC_Setup_.. argument.");

                            string installerFileName = args[i + 1];

                            // Example: "HP_JAMC_Setup_<guid>_abc.exe" splits on '.' into the stem
                            // and "exe". Only the stem is used, and a name with no dot is ignored.
                            string[] installerFileNameParts = installerFileName.Split('.');

                            if (installerFileNameParts.Length > 1)
                            {
                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() split out HP_JAMC_Setup_*.exe argument.");

                                // The first 14 characters, the length of HP_JAMC_Setup_, are
                                // dropped without checking that they match, so the stem is assumed
                                // to start with that prefix; "HP_JAMC_Setup_<guid>_abc" becomes
                                // "<guid>_abc".
                                string registrationKeyPlusFmsLocationCode = installerFileNameParts[0].Trim().Remove(0, "HP_JAMC_Setup_".Length);

                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() remove HP_JAMC_Setup_ from argument.");

                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found reg key + stack code");

                                string[] registrationKeyPlusFmsLocationCodeParts = registrationKeyPlusFmsLocationCode.Split('_');

                                // A GUID in its usual hyphenated form has no underscores, so
                                // exactly two parts means key plus location code. Any other count
                                // leaves both flags untouched, and the loop moves on to later
                                // arguments.
                                if (registrationKeyPlusFmsLocationCodeParts.Length == 2)
                                {
                                    tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() split reg key and stack code");

                                    // A key that fails to parse replaces any earlier value with
                                    // Guid.Empty, but the location code is still processed.
                                    setRegistrationKey = Guid.TryParse(registrationKeyPlusFmsLocationCodeParts[0], out registrationKey);

                                    if (setRegistrationKey)
                                    {
                                        tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found reg key");
                                    }
                                    else
                                    {
                                        tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() reg key NOT FOUND");
                                    }

                                    string fmsLocationCode = registrationKeyPlusFmsLocationCodeParts[1];

                                    // A trailing underscore gives an empty code. The search then
                                    // stops and keeps whatever registration key was found.
                                    if (string.IsNullOrEmpty(fmsLocationCode))
                                    {
                                        setFmsLocation = false;
                                        break;
                                    }

                                    tracer.DebugMsg("Found fmsLocationCode " + fmsLocationCode);

                                    setFmsLocation = true;

                                    // The flag is set before the lookup and cleared if the code
                                    // maps to no URI.
                                    fmsLocationUri = JamcFileNameUtilities.GetPublicWebUrlByPublicWebUrlCode(fmsLocationCode);

                                    if (fmsLocationUri == null)
                                    {
                                        setFmsLocation = false;
                                        break;
                                    }

                                    tracer.DebugMsg("Found fmsLocationUri " + fmsLocationUri.ToString());
                                    
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else if (args == null)
            {
                tracer.WarningMsg("GetRegistrationKeyAndFmsLocationFromArgs() args was null.");
            }
            else if (args.Length == 0)
            {
                tracer.WarningMsg("GetRegistrationKeyAndFmsLocationFromArgs() args length == 0.");
            }

            tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() Exit.");
        }

        /// <summary>
        /// Takes the registration key and cloud location from the installer file name argument into the config,
        /// builds the container with its default modules, and starts the CloudProxy it resolves (OnStop stops it).
        /// </summary>
        protected override void OnStart(string[] args)
        {
            tracer.DebugMsg("OnStart()");
            bool setRegistrationKey = false;
            bool setFmsLocation = false;
            GetRegistrationKeyAndFmsLocationFromArgs(args, ref this.registrationKey, ref setRegistrationKey, ref this.fmsLocationUri, ref setFmsLocation);
            // Config values are overwritten only when the file name supplied them. A start without
            // the installer argument keeps what the config already holds.
            if (setRegistrationKey)
            {
                this.config.SetConfigItem(ConfigFilePropertyNames.RegistrationKey, this.registrationKey.ToString());
            }

            if (setFmsLocation)
            {
                this.config.SetConfigItem(ConfigFilePropertyNames.FmsLocation, this.fmsLocationUri.ToString());
            }

            // A new container is built on every start, because OnStop disposes the previous one.
            this.container = new Container();
            this.container.AddDefaultModules();
            this.cloudProxy = (ICloudProxy)this.container.Resolve(typeof(ICloudProxy));
            this.cloudProxy.Start();
        }

        protected override void OnStop()
        {
            // Assumes OnStart completed, since the container and proxy are used without null
            // checks. The proxy is stopped first, then discovery is cancelled through the same
            // container, and only then is the container disposed.
            this.cloudProxy.Stop();

            if (!CloudProxyEnvironment.RunningMono)
            {
                var discoveryFacade = this.container.Resolve(typeof(IDiscoveryFacade)) as IDiscoveryFacade;

                if (discoveryFacade != null)
                {
                    discoveryFacade.CancelAllDiscovery();
                }
            }

            this.container.Dispose();
            this.container = null;
            this.cloudProxy = null;
            tracer.DebugMsg("OnStop()");
        }

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Disposing in Dispose(bool)")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            // 
            // CloudProxyService
            // 
            this.CanShutdown = true;
            this.ServiceName = "IXVEVO Jetadmin cloud connector";
        }
    }
}
