/*
 * Hosts one MEF plugin behind a MarshalByRefObject, so it can be called through .NET Remoting. The
 * constructor resolves services from a dependency container, reads the certificate settings from
 * configuration and installs a server-certificate callback. LoadPlugin then composes exports from
 * this assembly and a plugin directory and picks Target by type name. InitializePlugin,
 * ExecutePlugin and CancelPlugin each forward to Target, and each first requires a loaded plugin
 * through GuardPluginNotNull. Dispose releases the catalogs and the container that LoadPlugin
 * created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Registration;
using System.Linq;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.MefContract;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.MefComposer.ContainerModules;
using IXVEVO.Fms.Proxy.ServerComm;
using log4net;
using IO = System.IO;

namespace IXVEVO.Fms.Proxy.MefComposer
{
    public class Composer : MarshalByRefObject, IDisposable
    {
        private const string compName = "IXVEVO.Fms.Proxy.MefComposer";
        /// <summary>
        /// Backing fields for the public flags. They are set in the constructor from configuration
        /// and read by the validation callback on each TLS handshake.
        /// </summary>
        private bool validateCertificates;
        private bool checkCertificateRevocations;
        /// <summary>
        /// Built from configuration. It supplies FmsLocation, which picks the host that gets full
        /// validation, and WebProxy for the revocation check.
        /// </summary>
        private CloudProxyInfo proxyInfo;
        /// <summary>
        /// Created by LoadPlugin and released by Dispose.
        /// </summary>
        private CompositionContainer container;
        private DirectoryCatalog directoryCatalog;
        private AssemblyCatalog assemblyCatalog;

        public Composer()
        {
            try
            {
                // Setup logging globals

                GlobalContext.Properties["DynamicTracingPath"] = DirectoryFinder.GetDynamicTracingDirectory(null);
                // These three directory paths and the separator become log4net global context
                // properties, which log4net layouts and appender settings can reference.
                GlobalContext.Properties["DynamicAuditPath"] = DirectoryFinder.GetDynamicAuditDirectory(null);
                GlobalContext.Properties["DynamicCachePath"] = DirectoryFinder.GetDynamicCacheDirectory(null);
                GlobalContext.Properties["DirectorySeparatorChar"] = IO.Path.DirectorySeparatorChar;

                // Setup container

                using (IContainer pluginContainer = new Container())
                {
                    // Default modules plus performance counters are registered before any Resolve
                    // below.
                    pluginContainer.AddDefaultModules();
                    pluginContainer.AddModule(new PerformanceCountersContainerModule());

                    // Resolved services are kept in properties for later use by plugin calls and
                    // the validation callback.
                    PostPluginsResults = pluginContainer.Resolve<IServerRestComm>();
                    Config = pluginContainer.Resolve<IConfigFile>();
                    CertificateValidation = pluginContainer.Resolve<ISetupCertificateValidation>();
                    CertificateValidator = pluginContainer.Resolve<IServerCertificateValidator>();
                    Log = pluginContainer.Resolve<ICloudProxyAuditLogger>();

                    // Any value other than false in any casing enables the setting: "False" gives
                    // false, "yes" gives true.
                    ValidateCertificates = Config.GetConfigItem("ValidateCertificates", "false", false).ToUpperInvariant() == "FALSE" ? false : true;
                    CheckCertificateRevocations = Config.GetConfigItem("CheckCertificateRevocations", "false", false).ToUpperInvariant() == "FALSE" ? false : true;

                    proxyInfo = new CloudProxyInfo(Config);
                    // proxyInfo is built just above because the callback handed over here reads
                    // it.
                    CertificateValidation.SetupServicePointManager(MefComposerServerCertificateValidationCallback);
                    // The framework's own revocation-list check is turned off. Revocation is
                    // checked instead in ValidateCertificate, through CertificateValidator, when
                    // CheckCertificateRevocations is set.
                    ServicePointManager.CheckCertificateRevocationList = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure during construction surfaces as MEF's CompositionException, with the
                // original exception as its inner exception.
                throw new CompositionException("Constructing Composer", ex);
            }
        }

        /// <summary>
        /// Filled from the resolved IServerRestComm and passed to every plugin Run.
        /// GuardPluginNotNull rejects null.
        /// </summary>
        public IPostPluginsResults PostPluginsResults { get; set; }

        public ICloudProxyAuditLogger Log { get; protected set; }

        /// <summary>
        /// All plugin exports found by the last LoadPlugin, or null until it has run.
        /// </summary>
        public IEnumerable<IMefPlugin> Exports { get; protected set; }

        /// <summary>
        /// The export whose full type name matches the plugin file name. Every plugin call goes to
        /// it.
        /// </summary>
        public IMefPlugin Target { get; protected set; }

        private IConfigFile Config { get; set; }
        private ISetupCertificateValidation CertificateValidation { get; set; }

        private IServerCertificateValidator CertificateValidator { get; set; }

        public bool ValidateCertificates
        {
            get { return validateCertificates; }
            set { validateCertificates = value; }
        }

        public bool CheckCertificateRevocations
        {
            get { return checkCertificateRevocations; }
            set { checkCertificateRevocations = value; }
        }

        /// <summary>
        /// Must run before InitializePlugin, ExecutePlugin or CancelPlugin. Guard throws if either
        /// argument is null or empty.
        /// </summary>
        public void LoadPlugin(string pluginPath, string pluginName)
        {
            Guard.ArgumentNotNullOrEmpty(pluginPath, "pluginPath");
            Guard.ArgumentNotNullOrEmpty(pluginName, "pluginName");

            var builder = new RegistrationBuilder();
            // Every type deriving from IMefPlugin is exported under that contract, so plugins need
            // no Export attributes.
            builder.ForTypesDerivedFrom<IMefPlugin>().Export<IMefPlugin>();

            using (var catalog = new AggregateCatalog())
            {
                // The catalogs and container are kept in fields so Dispose can release them later.
                assemblyCatalog = new AssemblyCatalog(typeof (Composer).Assembly, builder);
                catalog.Catalogs.Add(assemblyCatalog);

                directoryCatalog = new DirectoryCatalog(pluginPath, builder);
                catalog.Catalogs.Add(directoryCatalog);

                container = new CompositionContainer(catalog);

                // Registers the container as an export of itself, so parts that import
                // CompositionContainer receive this one.
                AttributedModelServices.ComposeExportedValue(container, container);

                Exports = container.GetExportedValues<IMefPlugin>();

                if (Exports != null)
                {
                    // Matches the full type name, namespace included, against the file name
                    // without extension, ignoring case. For example, "My.Plugin.dll" gives
                    // "My.Plugin", which matches a type My.Plugin but not My.Plugins.Plugin. With
                    // no match Target is null and the guard throws.
                    Target = Exports.FirstOrDefault(a => string.Compare(a.GetType().ToString(), IO.Path.GetFileNameWithoutExtension(pluginName), StringComparison.OrdinalIgnoreCase) == 0);
                    GuardPluginNotNull();
                }
            }
        }

        /// <summary>
        /// Asks the loaded plugin to shut down. Throws ComposerException if no plugin is loaded.
        /// </summary>
        public void CancelPlugin()
        {
            GuardPluginNotNull();
            Target.Shutdown();
        }

        public void InitializePlugin()
        {
            GuardPluginNotNull();
            Target.Initialize();
        }

        /// <summary>
        /// Both arguments must be non-null. The plugin receives them together with
        /// PostPluginsResults, which it uses to report results.
        /// </summary>
        public void ExecutePlugin(Collection<DataValues> paramList, Uri pluginsUpdateUri)
        {
            GuardPluginNotNull();
            Guard.ArgumentNotNull(paramList, "paramList");
            Guard.ArgumentNotNull(pluginsUpdateUri, "pluginsUpdateUri");

            Target.Run(paramList, PostPluginsResults, pluginsUpdateUri);
        }

        /// <summary>
        /// Stops serving this object over remoting, so remote proxies no longer reach it.
        /// </summary>
        public void Disconnect()
        {
            RemotingServices.Disconnect(this);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Checks Exports, then Target, then PostPluginsResults, and throws ComposerException
        /// naming the first one that is null.
        /// </summary>
        internal void GuardPluginNotNull()
        {
            if (Exports == null)
            {
                throw new ComposerException("Exports is null");
            }

            if (Target == null)
            {
                throw new ComposerException("Target is null");
            }

            if (PostPluginsResults == null)
            {
                throw new ComposerException("PostPluginsResults is null");
            }
        }

        /// <summary>
        /// With validation off, every certificate is accepted and this is logged. With it on, a
        /// request to the host in FmsLocation gets the full check. Any other host, or a sender that
        /// is not an HttpWebRequest, passes only when there are no policy errors.
        /// </summary>
        internal bool MefComposerServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (ValidateCertificates)
            {
                HttpWebRequest request = sender as HttpWebRequest;
                var server = new Uri(proxyInfo.FmsLocation);

                if (request != null && request.RequestUri.Host == server.Host)
                {
                    return ValidateCertificate(certificate, sslPolicyErrors);
                }

                return sslPolicyErrors == SslPolicyErrors.None;
            }
            else
            {
                Log.LogInfo(compName, "CertificateValidation is disabled.  Not Validating Certificate");
            }

            return true;
        }

        /// <summary>
        /// Fails on any SSL policy error and logs each flag that is set. If revocation checking is
        /// enabled, it also fails when the certificate is null or when CertificateValidator reports
        /// it revoked, checked through the configured web proxy.
        /// </summary>
        private bool ValidateCertificate(X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            string cert = certificate != null ? certificate.ToString() : "(null)";
            Log.LogInfo(compName, "Validating Certificate: " + cert);

            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
                {
                    Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNotAvailable");
                }
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
                {
                    Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateNameMismatch");
                }
                if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
                {
                    Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - RemoteCertificateChainErrors");
                }
                // Logs the combined flags, for example "RemoteCertificateNameMismatch,
                // RemoteCertificateChainErrors" when both are set.
                Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate: " + sslPolicyErrors);

                return false;
            }

            if (CheckCertificateRevocations)
            {
                Log.LogInfo(compName, "Validating Certificate revocation list");
                if (certificate != null)
                {
                    var result = CertificateValidator.HasCertificateBeenRevoked(certificate, proxyInfo.WebProxy);

                    // A false result.Result means the revocation check did not pass.
                    if (!result.Result)
                    {
                        Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Certificate failed CRL validation");
                        return false;
                    }
                }
                else
                {
                    Log.LogError(compName, "TROUBLESHOOTING FAIL - Certificates - Invalid Certificate.  Certificate is NULL");
                    return false;
                }
            }
            else
            {
                Log.LogInfo(compName, "Not validating Certificate revocation list");
            }

            Log.LogInfo(compName, "TROUBLESHOOTING PASS - Certificates - Valid Certificate");
            return true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only managed objects are released. Each field is nulled after disposal, so a second
        /// Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clean up mananged code
                if (assemblyCatalog != null)
                {
                    assemblyCatalog.Dispose();
                    assemblyCatalog = null;
                }

                if (directoryCatalog != null)
                {
                    directoryCatalog.Dispose();
                    directoryCatalog = null;
                }

                if (container != null)
                {
                    container.Dispose();
                    container = null;
                }
            }
        }
        #endregion
    }
}
