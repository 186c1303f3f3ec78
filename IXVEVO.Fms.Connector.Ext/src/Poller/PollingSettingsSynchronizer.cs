using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Poller;
using IXVEVO.Fms.Common.Code;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// This class is responsible for synchronizing the polling settings cache with the settings retrieved from the polling settings service in FMS.
    /// </summary>
    public class PollingSettingsSynchronizer : IPollingSettingsSynchronizer, IConnectorModule, IEventListener
    {
        private const string PollingInstructionSubPath = "/ProxyAPI/Settings/PollingInstructions";
        const int SynchronizeRetryCount = 3;
        static readonly TimeSpan RetryWaitTime = TimeSpan.FromMinutes(2);
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("PollingSettingsSynchronizer", typeof(PollingSettingsSynchronizer));
        /// <summary>
        /// Kept in a field so tests can replace it through DelayFunc and skip the two-minute waits.
        /// </summary>
        private Func<TimeSpan, Task> delayFunc = Task.Delay;
        private readonly IConnectorStateQuery connectorState;
        private readonly IFmsJsonClient client;
        private readonly IPollingWorkRepository repository;
        private IEventSubscription statusSubscription;
        /// <summary>
        /// A single slot, so sync passes from startup, events and server requests never overlap; a
        /// caller waits until the current pass ends.
        /// </summary>
        private SemaphoreSlim mutex = new SemaphoreSlim(1);

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingSettingsSynchronizer"/> class.
        /// </summary>
        /// <param name="connectorState">State of the connector.</param>
        /// <param name="client">The client.</param>
        /// <param name="repository">The repository.</param>
        public PollingSettingsSynchronizer(IConnectorStateQuery connectorState, IFmsJsonClient client, IPollingWorkRepository repository)
        {
            Guard.ArgumentNotNull(connectorState, "connectorState");
            Guard.ArgumentNotNull(client, "client");
            Guard.ArgumentNotNull(repository, "repository");
            this.connectorState = connectorState;
            this.client = client;
            this.repository = repository;
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public async Task StartAsync()
        {
            Tracer.InfoMsg("ConnectorModuleStatus=starting");
            this.Status = ConnectorModuleStatus.Starting;
            // Subscribes before the first sync, so a Connected event that arrives during startup
            // still causes another sync.
            statusSubscription = ConnectorContext.EventRouter.SubscribeEvent(this, typeof(ConnectorStatusChangedEvent), EventFilter.Equals("Status", ConnectorStatus.Connected.ToString()));
            await this.SynchronizePollingSettingsAsync(false, "startup");
            this.Status = ConnectorModuleStatus.Running;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping PollingSettingsSynchronizer.");
            try
            {
                this.Status = ConnectorModuleStatus.StopRequested;
                ConnectorContext.EventRouter.UnsubscribeEvent(statusSubscription);
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("PollingSettingsSynchronizer experienced an error. We may not stop correctly.", e);
            }

            this.Status = ConnectorModuleStatus.Stopped;
            Tracer.InfoMsg("PollingSettingsSynchronizer Stopped.");
        }

        /// <summary>
        /// Pulls the polling settings from the server interface if the connector is configured and registered.
        /// </summary>
        public async Task SynchronizePollingSettingsAsync(bool doResetState, string source)
        {
            // When the connector is unregistered or upgrading, the call does nothing and does not
            // take the mutex.
            if (this.connectorState.IsRegistered && this.connectorState.IsNotUpgrading)
            {
                await mutex.WaitAsync();
                Tracer.InfoMsg("Retrieving pollingsettings from the server with path={0}, source={1}", null, PollingInstructionSubPath, source);
                try
                {
                    var pollingInstructions = await this.TryGetPollingSettings(source);
                    // Null means every attempt failed, so the cached data stays as it was instead
                    // of being cleared.
                    if (pollingInstructions != null)
                    {
                        await this.repository.SaveAsync(pollingInstructions, doResetState);
                    }
                }
                catch (Exception e)
                {
                    Tracer.WarningMsg("Exception in SynchronizePollingSettingsAsync", e);
                }
                // Release is outside any finally block, but the catch above takes every exception
                // from the fetch and the save, so release is reached.
                mutex.Release();
            }
        }

        private async Task<IEnumerable<PollingInstruction>> TryGetPollingSettings(string source)
        {
            // HTTP errors, client errors including NotFound, and caller cancellation stop the
            // retries at once. Only timeouts and other exceptions are retried.
            bool unrecoverableError = false;
            int tryCount = 0;

            // At most 3 attempts, with a 2-minute wait after each failed one, including the last;
            // the worst case is about 6 minutes plus request time.
            while (tryCount < SynchronizeRetryCount)
            {
                try
                {
                    var pollingInstructions = await this.client.GetAsync<IEnumerable<PollingInstruction>>(PollingInstructionSubPath + "?reason=" + source);
                    Tracer.DebugMsg("Retrieved polling instructions from server");
                    return pollingInstructions;
                }
                catch (System.Web.Http.HttpResponseException httpResponseException)
                {
                    Tracer.InfoMsg("HttpResponseException while getting polling instructions", httpResponseException);
                    unrecoverableError = true;
                }
                catch (FmsJsonClientException fmsJsonClientException)
                {
                    if (fmsJsonClientException.StatusCode == HttpStatusCode.NotFound)
                    {
                        Tracer.VerboseMsg("Did not receive any polling instructions. Status code is NotFound.");
                    }
                    else
                    {
                        Tracer.WarningMsg("FmsJsonClientException while getting polling instructions", fmsJsonClientException);
                    }

                    unrecoverableError = true;
                }
                catch (Exception e)
                {
                    TaskCanceledException taskEx = e as TaskCanceledException;
                    if (taskEx != null)
                    {
                        Tracer.InfoMsg("IsCancellationRequested={0}", null, taskEx.CancellationToken.IsCancellationRequested.ToString());
                        // If the token was not cancelled, the cancellation is treated as a request
                        // timeout and retried.
                        if (taskEx.CancellationToken.IsCancellationRequested)
                        {
                            unrecoverableError = true;
                        }
                        else
                        {
                            Tracer.WarningMsg("Timeout occurred while getting polling instructions, retrying, count={0}", null, tryCount);
                        }
                    }
                    else
                    {
                        Tracer.WarningMsg("Exception in TryGetPollingSettings", e);    
                    }
                }

                if (unrecoverableError)
                {
                    break;
                }

                tryCount++;
                await this.delayFunc(RetryWaitTime);
            }

            return null;
        }

        /// <summary>
        /// Added for calibration in the unit tests.
        /// </summary>
        /// <value>
        /// The func.
        /// </value>
        internal Func<TimeSpan, Task> DelayFunc
        {
            set { delayFunc = value; }
        }

        /// <summary>
        /// The state of the polling settings synchronizer.
        /// </summary>
        public ConnectorModuleStatus Status { get; private set; }


        /// <summary>
        /// Releases all the resources used by the <see cref="PollingSettingsSynchronizer" /> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the <see cref="PollingSettingsSynchronizer" /> class and optionally releases the managed resources.
        /// </summary>
        /// <param name="isDisposing">if set to <c>true</c> releases both managed and unmanaged resources; <c>false</c> releases only unmanaged resources.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            if (this.mutex != null)
            {
                this.mutex.Dispose();
                this.mutex = null;
            }
        }

        /// <summary>
        /// Listens for the connector status to become Connected and when it does, runs the synchronizer.
        /// </summary>
        /// <param name="fmsEvent">The FMS event.</param>
        public void OnEvent(FmsEvent fmsEvent)
        {
            var statusChanged = fmsEvent as ConnectorStatusChangedEvent;
            if (statusChanged != null)
            {
                Tracer.DebugMsg("Connector status changed to {0}", null, statusChanged.Status.ToString());
                // Not awaited, because the event callback is synchronous. Errors are already
                // caught inside the sync.
                SynchronizePollingSettingsAsync(false,"event").ForgetSafely();
            }
        }
    }
}
