using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Ext.DependencyInjection;

namespace IXVEVO.Fms.Connector.Ext
{
    /// <summary>
    /// Hosts the connector. Start resolves modules from the container, and stop halts them in
    /// parallel, then disposes what was resolved.
    /// </summary>
    public class ExtServiceExtension : IDisposable
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ExtServiceExtension));

        private IContainer container;
        private IEnumerable<IConnectorModule> modules;
        private Task<List<Task>> runningTask;
        private IContainerResolution containerResolution;
        private IConnector connector;

        public ICloudProxyInfo Info { get; private set; }

        public ICloudProxyData Data { get; private set; }

        /// <summary>
        /// Created on first use, so a subclass can assign its own resolution through the setter
        /// before ServiceStart. Dispose clears it, and a later read builds a fresh one.
        /// </summary>
        protected IContainerResolution CR
        {
            get
            {
                if (containerResolution == null)
                {
                    containerResolution = new ContainerResolution();
                }
                return containerResolution;
            }
            set
            {
                containerResolution = value;
            }
        }

        public ExtServiceExtension() : this(null)
        {
        }

        protected ExtServiceExtension(IContainer container)
        {
            // A null container is replaced by an ExtendedContainer, so container is never null
            // until Dispose.
            this.container = container ?? new ExtendedContainer();
        }

        public void ServiceStart(string[] args)
        {
            try
            {
                // If resolution throws, Info, Data, runningTask and modules stay unset.
                // ServiceStop copes with that by falling back to empty lists.
                IContainerResolutionData resolutionData = CR.ResolveContainerModules(args, container);
                Info = resolutionData.CPInfo;
                Data = resolutionData.CPData;
                runningTask = resolutionData.RunningTask;
                connector = container.Resolve<IConnector>();
                connector?.StartupNotification();
                modules = resolutionData.Modules;
            }
            catch (Exception ex)
            {
                tracer.CriticalMsg("Exception in OnStart().", ex);
                // A startup failure is swallowed when the responder still resolves, and the
                // service keeps running with partial function. Otherwise the original exception is
                // rethrown to stop the service.
                try
                {
                    if (container.Resolve<IWorkResultResponder>() == null)
                    {
                        throw new ArgumentNullException("responder");
                    }
                    if (container.Resolve<IWorkResultResponder>() == null)
                    {
                        throw new ArgumentNullException("responder");
                    }
                    tracer.WarningMsg("Able to attempt communication with JAM. JAMC will continue to run but may not perform all of its functions.");
                }
                catch (Exception)
                {
                    tracer.WarningMsg("Could not resolve responder or requestor. JAMC will shut down since we cannot communicate with JAM.");
                    throw;
                }
            }
        }

        public void ServiceStop()
        {
            tracer.InfoMsg("Stopping");
            // Blocks until the running-task list exists. Those tasks are then awaited together
            // with the module stops.
            List<Task> tasks = runningTask?.Result ?? new List<Task>();
            connector?.ShutdownNotification();

            foreach (IConnectorModule module in modules ?? new List<IConnectorModule>())
            {
                try
                {
                    tracer.InfoMsg("Stopping {0} module", null, module.GetType().Name);
                    // Each Stop runs on the thread pool so a slow module does not hold up the
                    // rest. An exception from Stop ends up in its task, not in this catch.
                    tasks.Add(Task.Run(() => module.Stop()));
                }
                catch (Exception ex)
                {
                    tracer.ErrorMsg("Exception thrown while stopping connector module: {0}", ex, module.GetType().Name);
                }
            }

            Task allStopped = Task.WhenAll(tasks);
            if (!allStopped.IsCompleted)
            {
                try
                {
                    tracer.InfoMsg("Waiting for all modules to stop... This will exit after 10 seconds if not stopped.", null);
                    // The wait is capped at 10 seconds, and disposal goes ahead even if modules
                    // are still running. A faulted task makes Wait throw AggregateException, which
                    // is logged below.
                    allStopped.Wait(TimeSpan.FromSeconds(10));
                }
                catch (Exception ex)
                {
                    tracer.WarningMsg("Exception waiting for modules to stop", ex);
                }
            }

            tracer.InfoMsg("All modules stopped");
            tracer.InfoMsg("Disposing");
            // Disposes here, so the fields are null afterwards and a later Dispose call finds
            // nothing left to release.
            Dispose(true);
            tracer.InfoMsg("Shutting down LocalEventRouter");
            ConnectorContext.DisposeEventRouter();
            tracer.InfoMsg("Stopped");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            tracer.DebugMsg("CloudProxyServiceExtension Dispose()");
            if (disposing)
            {
                // Modules are disposed before the resolution and the container. Each module is
                // cast to IDisposable, so one that does not implement it throws
                // InvalidCastException.
                if (modules != null)
                {
                    foreach (IConnectorModule module in modules)
                    {
                        ((IDisposable)module).Dispose();
                    }
                    modules = null;
                }

                if (containerResolution != null)
                {
                    ((IDisposable)containerResolution).Dispose();
                    containerResolution = null;
                }

                if (container != null)
                {
                    ((IDisposable)container).Dispose();
                    container = null;
                }
            }
        }
    }
}
