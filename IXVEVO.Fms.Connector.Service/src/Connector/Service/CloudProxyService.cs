/*
 * Hosts the connector as a Windows service. Construction configures log4net once per process.
 * OnStart runs the extension's ServiceStart on a background task, and OnStop calls its
 * ServiceStop. Both startupTask and serviceExtension are set only by OnStart, so WaitOnStartup and
 * OnStop rely on OnStart having run first. Every message goes through the shared static tracer.
 */
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using IXVEVO.Fms.Connector.Ext;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Service
{
    public class CloudProxyService : ServiceBase
    {
        public CloudProxyService()
        {
            // This runs on every construction, but the tracer check means only the first instance
            // in the process configures log4net.
            InitializeLogging();
            InitializeComponent();
        }

        private ExtServiceExtension serviceExtension;
        private Task startupTask;

        private static void InitializeLogging()
        {
            // If we are already initialized, skip
            if (tracer != null)
            {
                return;
            }

            // These properties are set before Configure so they are in place when the XML
            // configuration is read.
            log4net.GlobalContext.Properties["DynamicTracingPath"] = DirectoryFinder.GetDynamicTracingDirectory();
            log4net.GlobalContext.Properties["DynamicAuditPath"] = DirectoryFinder.GetDynamicAuditDirectory();
            log4net.GlobalContext.Properties["DynamicCachePath"] = DirectoryFinder.GetDynamicCacheDirectory();
            log4net.GlobalContext.Properties["DirectorySeparatorChar"] = Path.DirectorySeparatorChar;

            log4net.Config.XmlConfigurator.Configure();
            tracer = log4net.LogManager.GetLogger("IXVEVO.Fms.Connector.Service");
        }

        // this is synchronous
        protected bool WaitOnStartup()
        {
            try
            {
                // Blocks until startup finishes and needs OnStart to have set startupTask. A
                // faulted task throws AggregateException here, which becomes false.
                startupTask.Wait();
            }
            catch (AggregateException ae)
            {
                foreach (var ex in ae.InnerExceptions)
                {
                    TraceMessage(log4net.Core.Level.Error, "Error in Startup", ex);
                }
                return false;
            }
            return true;
        }

        // this is asynchronous
        protected override async void OnStart(string[] args)
        {
            TraceMessage(log4net.Core.Level.Info, "CloudProxyService.OnStart()", null);

            // Ability to start the service in debug mode by copying a file into the assembly folder.
            var directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The debugger is launched only when service_debug.txt sits beside the executing
            // assembly. A null directory skips the check.
            if (directoryName != null && new FileInfo(Path.Combine(directoryName, "service_debug.txt")).Exists)
            {
                Debugger.Launch();
            }

            // OnStart returns at its first await, so its caller sees the service as started while
            // ServiceStart still runs on the thread pool.
            this.startupTask = Task.Run(() =>
            {
                // The extension is assigned inside the task, so an OnStop before this point finds
                // it null and the null-conditional call skips it.
                this.serviceExtension = new ExtServiceExtension();
                try
                {
                    this.serviceExtension.ServiceStart(args);
                }
                catch (Exception ue)
                {
                    TraceMessage(log4net.Core.Level.Critical, "There was an error starting JAMC that we could not recover from.", ue);
                    // Rethrowing faults the task, which is what IsFaulted and WaitOnStartup read.
                    throw;
                }
                TraceMessage(log4net.Core.Level.Info, "CloudProxyService is started.", null);
            });

            // A failure within the first 10 seconds is rethrown here as the task's
            // AggregateException. Later failures show up only through WaitOnStartup.
            await Task.Delay(10000);
            if (this.startupTask.IsFaulted)
            {
                throw this.startupTask.Exception;
            }
        }

        protected override void OnStop()
        {
            TraceMessage(log4net.Core.Level.Info, "CloudProxyService.OnStop()", null);
            try
            {
                this.serviceExtension?.ServiceStop();
                TraceMessage(log4net.Core.Level.Info, "Stopped", null);
            }
            catch (Exception)
            {
                TraceMessage(log4net.Core.Level.Info, "Service did not stop within timeout of 10 sec", null);
            }
        }

        private static void TraceMessage(log4net.Core.Level level, string nonLocalizedText, Exception exception)
        {
            // Messages are written only when the logger is a log4net hierarchy logger. Other
            // logger types drop them.
            if (tracer.Logger is log4net.Repository.Hierarchy.Logger)
            {
                tracer.Logger.Log(typeof(CloudProxyService), level, nonLocalizedText, exception);
            }
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Designer

        private void InitializeComponent()
        {
            CanShutdown = true;
            ServiceName = "IXVEVO Jetadmin cloud connector";
        }
        #endregion

        private static ILog tracer;

        private IContainer components;
    }
}
