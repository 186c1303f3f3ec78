/*
 * Connector module that marks itself Running on start and returns a task that ends when Stop
 * finishes. Stop halts all discoveries through the discovery manager. If jobs were running during
 * a connector upgrade, it first waits ten seconds before completing.
 */
namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    
    public class DiscoveryConnectorModule : IConnectorModule
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DiscoveryConnectorModule));
        private readonly IDiscoveryManager discovery;
        private readonly IConnectorStateQuery connectorState;
        private TaskCompletionSource<int> taskCompletionSource;

        public DiscoveryConnectorModule(IDiscoveryManager discovery, IConnectorStateQuery connectorState)
        {
            Guard.ArgumentNotNull(discovery, "discovery");
            Guard.ArgumentNotNull(connectorState, "connectorState");

            this.discovery = discovery;
            this.connectorState = connectorState;
        }

        public ConnectorModuleStatus Status
        {
            get; private set;
        }

        public Task StartAsync()
        {
            this.Status = ConnectorModuleStatus.Running;
            taskCompletionSource = new TaskCompletionSource<int>();

            // The returned task is the continuation, so callers see completion only after Status
            // becomes Stopped, including when Stop faulted the source.
            var result = taskCompletionSource.Task.ContinueWith(t =>
            {
                this.Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("Cancelled all discoveries.");
                Tracer.InfoMsg("DiscoveryConnectorModule stopped.");
            });
            return result;
        }

        public void Stop()
        {
            Tracer.InfoMsg("Cancelling all discoveries.");
            try
            {
                this.Status = ConnectorModuleStatus.Stopping;
                // Lifted nullable addition: if either lookup returns null the sum is null and the
                // comparison with 0 is false, so there is no wait; 2 local plus 0 cloud jobs gives
                // 2.
                int? remaingJobs = this.discovery.GetLocalJobs()?.Count + this.discovery.GetCloudJobs()?.Count;
                this.discovery.StopAllDiscoveriesForever();
                if (remaingJobs > 0 && this.connectorState.IsUpgradingConnector)
                {
                    Tracer.DebugMsg("Sleeping 10 seconds to allow discoveries a chance to stop before we upgrade.");
                    Thread.Sleep(10000);
                }
                // Completing the source runs the StartAsync continuation, which sets Stopped.
                taskCompletionSource.SetResult(0);
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("DiscoveryConnectorModule experienced an error. We may not stop correctly.", ex);
                taskCompletionSource.SetException(ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The module holds nothing that needs releasing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
