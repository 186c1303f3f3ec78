namespace IXVEVO.Fms.Connector.Monitor
{
    using DependencyInjection;
	using System;
	using System.ServiceProcess;
	using IXVEVO.Fms.Connector.Monitor.File;
	using IXVEVO.Fms.Connector.Monitor.Web;
	using IXVEVO.Fms.Connector.Base.Web;
	using IXVEVO.Fms.Common.Utility;
	using log4net;
	using log4net.Repository.Hierarchy;
	using IXVEVO.Fms.Common.DependencyInjection;
	using System.Diagnostics;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Defines the monitor service.
    /// </summary>
    public class MonitorService : ServiceBase
    {
		/// <summary>
		/// This property holds the JAMC Monitor instance.
		/// </summary>
		private IJamcMonitorWebApp monitor;
		/// <summary>
		/// This property holds the container.
		/// </summary>
		private IContainer itsContainer;
		/// <summary>
		/// Thie property holds the environment.
		/// </summary>
		private IEnvironment itsEnvironment;
		/// <summary>
		/// This property holds the path wrapper.
		/// </summary>
		private IPath itsPathWrapper;
		/// <summary>
		/// This property holds the tracer.
		/// </summary>
		private static ILog tracer;

		/// <summary>
        /// Initializes a new instance of the MonitorService class.
        /// </summary>
        /// <param name="containerFactory">A container factory to use with the program.</param>
        public MonitorService(IMonitorContainerFactory containerFactory)
        {
			// Initialize the container.
            InitializeContainer(containerFactory);
			
			// Initialize the logging.
			InitializeLogging();

            // This component sets the name of the service.
            InitializeComponent();

			// Initialize the monitor.
            InitializeMonitor();
        }
		#region Private methods
		/// <summary>
		/// This method initializes the logging.
		/// </summary>
		private void InitializeLogging()
		{
			// Don't re-initialize the tracer.
			if (tracer != null)
			{
				// The tracer is static, so a second MonitorService in the same process skips setup
				// and keeps the first configuration.
				return;
			}

			// Get the environment.
			itsEnvironment = itsContainer.Resolve<IEnvironment>();

			// Get the path wrapper.
			itsPathWrapper = itsContainer.Resolve<IPath>();

			// Initialize context items.
			GlobalContext.Properties["DynamicTracingPath"] =
				itsPathWrapper.Combine(itsEnvironment.GetLocalApplicationDataFolder(),
											  "IXVEVO", "JamcMonitor");
			// Both properties must be set before XmlConfigurator.Configure runs, because the
			// log4net configuration can only expand them at that point.
			GlobalContext.Properties["DirectorySeparatorChar"] = itsPathWrapper.DirectorySeparatorChar;

			// Initialize the logging subsystem.
			log4net.Config.XmlConfigurator.Configure();

			// Create the tracer.
			tracer = LogManager.GetLogger("IXVEVO.Fms.Connector.Monitor.Service");
		}
		#endregion

		#region Overrides
		/// <summary>
		/// On start of service.
		/// </summary>
		/// <param name="args">Arguments.</param>
		protected override void OnStart(string[] args)
		{
            try
            {
	            // A file named service_debug.txt beside the service binary makes start-up call
	            // Debugger.Launch, so a debugger can be attached before the monitor starts.
	            var assembly = Assembly.GetExecutingAssembly();
                var path = Path.GetDirectoryName(assembly.Location);
                if (path != null)
                {
                    var debug = new FileInfo(Path.Combine(path, "service_debug.txt"));
                    if (debug.Exists)
                    {
                        Debugger.Launch();
                    }
                }

                // Any failure here is logged and rethrown, so the service control manager sees the
                // start as failed.
                this.monitor.Start();
				InfoMessage("Started monitoring.");
			}
			catch (Exception exception)
			{
				ErrorMessage("Error starting the monitor service.  Error message=" + exception.Message);
				throw;
			}			
		}

		/// <summary>
		/// On stopping the service.
		/// </summary>
		protected override void OnStop()
        {
            // OnStop and OnShutdown both stop the monitor, and either may be the one to run,
            // depending on how the process ends.
            monitor.Stop();

			// Log this.
			InfoMessage("Stopped monitoring.");
        }

		/// <summary>
		/// On service shutting down.
		/// </summary>
		protected override void OnShutdown()
		{
			monitor.Stop();

			// Log this.
			InfoMessage("Service shutting down.");
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Do the actual initialization of the component.
		/// </summary>
		private void InitializeComponent()
        {
            ServiceName = "HPJamcMonitor";
        }

		/// <summary>
		/// Initialize the container.
		/// </summary>
		/// <param name="containerFactory">A container factory.</param>
		private void InitializeContainer(IMonitorContainerFactory containerFactory)
		{
			// Create the container using the factory.
			itsContainer = containerFactory.CreateMonitorContainer();

			// Add the default modules.
			itsContainer.AddDefaultModules();
		}

		/// <summary>
		/// Initialize the monitor.
		/// </summary>
		private void InitializeMonitor()
		{
			// Resolve the WebAppConfig.
			var webAppConfig = itsContainer.Resolve<IWebAppConfig>();

			// Save the container to it.  Circular dependency.
			webAppConfig.Container = itsContainer;

			// Create the monitor using the configuration.
			monitor = itsContainer.Resolve<IJamcMonitorWebApp>();
		}

		/// <summary>
		/// Releases any owned resources.
		/// </summary>
		/// <param name="disposing">True to dispose of managed resources, false otherwise.</param>
		protected override void Dispose(bool disposing)
		{
			// Check if disposing.
			if (disposing && itsContainer != null)
			{
				// Dispose of the container.
				itsContainer.Dispose();
				// The field is cleared so that a second Dispose call does not dispose the
				// container twice.
				itsContainer = null;
			}
			// The base class is disposed on every call, including the finalizer path where
			// disposing is false.
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// This method traces a message.
		/// </summary>
		/// <param name="level">Severity level of the message.</param>
		/// <param name="nonLocalizedText">Message to trace.</param>
		private static void TraceMessage(log4net.Core.Level level, string nonLocalizedText, Exception exception)
		{
			// Only use log4net tracer.
			if (tracer.Logger is Logger)
			{
				// Messages are only written when the logger is the log4net Hierarchy Logger; any
				// other logger type drops them silently.
				tracer.Logger.Log(typeof(MonitorService), level, nonLocalizedText, exception);
			}
		}

		/// <summary>
		/// This method traces an information message.
		/// </summary>
		/// <param name="nonLocalizedText">Message to trace.</param>
		private static void InfoMessage(string nonLocalizedText)
		{
			// Trace the information message.
			TraceMessage(log4net.Core.Level.Info, nonLocalizedText, null);
		}

		/// <summary>
		/// This method traces an error message.
		/// </summary>
		/// <param name="nonLocalizedText">Message to trace.</param>
		private static void ErrorMessage(string nonLocalizedText)
		{
			// Trace the error message.
			TraceMessage(log4net.Core.Level.Error, nonLocalizedText, null);
		}
    }
}
