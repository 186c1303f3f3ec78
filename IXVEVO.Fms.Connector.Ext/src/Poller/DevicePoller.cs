using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// This class retrieves polling work from a polling work repository and dispatches it for processing.
    /// </summary>
    public class DevicePoller : IConnectorModule
    {
        // Data fields
        private readonly IDevicePollerConfig pollerConfig;
        private readonly IConnectorStateQuery connectorState;
        private readonly IDevicePollingWorkManager pollingWorkManager;
        private CancellationTokenSource cancellationTokenSource;
        private readonly IEnumerable<IPollingWorkProcessor> pollingWorkProcessors;
        private readonly IWorkResultResponder resultResponder;
        // these locks validate both read and write, for state.
        private readonly object critical = new object();
        private SemaphoreSlim workMutex;

        // The number of tasks used to process polling work.
        private static int activeTaskCount = 0;

        // Tracer.
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(
            "DevicePoller",
            typeof(DevicePoller));

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePoller" /> class.
        /// Used to retrieve polling work from a repository and dispatch it for processing.
        /// </summary>
        /// <param name="pollerConfig">
        /// The poller configuration.
        /// </param>
        /// <param name="connectorState">
        /// The connector state.
        /// </param>
        /// <param name="pollingWorkManager">
        /// Implementation of IDevicePollingWorkManager.
        /// </param>
        /// <param name="pollingWorkProcessors">
        /// Collection of polling work processors. Every processor able to handle the polling work will be used to handle it.
        /// </param>
        /// <param name="resultResponder">
        /// This is used to queue the ServerLogMessageResponse of poller exceptions.
        /// </param>
        public DevicePoller(
            IDevicePollerConfig pollerConfig,
            IConnectorStateQuery connectorState,
            IDevicePollingWorkManager pollingWorkManager,
            IEnumerable<IPollingWorkProcessor> pollingWorkProcessors,
            IWorkResultResponder resultResponder
            )
        {
            Guard.ArgumentNotNull(pollerConfig, "pollerConfig");
            Guard.ArgumentNotNull(connectorState, "connectorState");
            Guard.ArgumentNotNull(pollingWorkManager, "pollingWorkManager");
            Guard.ArgumentNotNull(pollingWorkProcessors, "pollingWorkProcessors");
            Guard.ArgumentNotNull(resultResponder, "resultResponder");
            
            this.pollerConfig = pollerConfig;
            this.connectorState = connectorState;
            this.pollingWorkManager = pollingWorkManager;
            this.pollingWorkProcessors = pollingWorkProcessors;
            this.resultResponder = resultResponder;
            // The semaphore starts with every slot free and is capped at the same value, so at
            // most MaximumOverdueWorkCount processor calls run at once across all passes.
            workMutex = new SemaphoreSlim(pollerConfig.MaximumOverdueWorkCount, pollerConfig.MaximumOverdueWorkCount);
            this.Status = ConnectorModuleStatus.Stopped;
        }

        /// <summary>
        /// The state of the polling work dispatcher, which continuously monitors the polling work repository and dispatches polling work as it becomes available.
        /// </summary>
        public ConnectorModuleStatus Status { get; internal set; }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Starting;
            Tracer.InfoMsg("ConnectorModuleStatus=starting interval={0}", null, pollerConfig.Interval.ToString());
            
            // A fresh source is made on each start, because the delays and Wait calls in DoWork
            // all read its token.
            cancellationTokenSource = new CancellationTokenSource();
            
            // The continuation runs however the loop ends (normally, cancelled or faulted), so
            // Status always ends as Stopped.
            return StartPollingAsync().ContinueWith((Task t) => {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("DevicePoller Stopped.");
            });
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            Tracer.InfoMsg("Stopping DevicePoller.");

            try
            {
                Status = ConnectorModuleStatus.StopRequested;
                
                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("DevicePoller experienced an error. We may not stop correctly.", e);
            }
        }


        /// <summary>
        /// Releases all the resources used by the <see cref="DevicePoller" /> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources allocated by the <see cref="DevicePoller" /> class and optionally releases the managed resources.
        /// </summary>
        /// <param name="isDisposing">if set to <c>true</c> releases both managed and unmanaged resources; <c>false</c> releases only unmanaged resources.</param>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            if (workMutex != null)
            {
                workMutex.Dispose();
                workMutex = null;
            }
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        private async Task StartPollingAsync()
        {
            Tracer.VerboseMsg("Poller delay={0}", null, pollerConfig.Interval);
           
            // Stop only sets StopRequested, so the loop exits at the next check, which comes after
            // the current delay ends or is cancelled.
            while (this.Status != ConnectorModuleStatus.Stopped && this.Status != ConnectorModuleStatus.StopRequested)
            {
                // The initial delay is also repeated on every pass while the connector is
                // unregistered, so each unregistered pass waits InitialDelay plus Interval.
                if (this.Status == ConnectorModuleStatus.Starting || !connectorState.IsRegistered)
                {
                    await CreateDelayTask(pollerConfig.InitialDelay);
                }
                
                if (connectorState.IsRegistered && connectorState.IsNotUpgrading)
                {
                    GatedMoveState(ConnectorModuleStatus.LookupInProgress);

                    try
                    {
                        // The fetch size equals the semaphore size, so one pass never asks for more
                        // items than there are slots.
                        var overdueDevicePollingWork = await pollingWorkManager.RetrieveOverdueWorkAsync(pollerConfig.MaximumOverdueWorkCount);

                        var overdueWorkList = overdueDevicePollingWork.ToList();
                        Tracer.VerboseMsg("Requested overdueWork count={0}", null, overdueWorkList.Count);
                        
                        // Not awaited, since DoWork only dispatches work; each processor call runs on
                        // its own and frees its slot when done.
                        DoWork(overdueWorkList, cancellationTokenSource.Token);
                    }
                    catch (Exception retrievalException)
                    {
                        PostPollerExceptionLogMessage(retrievalException);
                    }
                }
                else
                {
                    GatedMoveState(ConnectorModuleStatus.Running);
                    Tracer.DebugMsg("ConnectorStatus=Running");
                }
                
                // A cancelled delay faults this method with a cancellation, which ends the loop
                // and lets the continuation in StartAsync set Stopped.
                await CreateDelayTask(pollerConfig.Interval);
            }

            this.Status = ConnectorModuleStatus.Stopped;
            Tracer.InfoMsg("ConnectorModuleStatus=stopped");
        }

        /// <summary>
        /// Status moves here under a lock, so a Stop running at the same time cannot be overwritten
        /// by the loop. After StopRequested, only Stopped is accepted.
        /// </summary>
        internal void GatedMoveState(ConnectorModuleStatus connectorModuleStatus)
        {
            lock(critical)
            {
                // Priority for state moves.
                // Once moved to stop, we never move out of that state.
                // We move out of starting to something different.
                if (Status == ConnectorModuleStatus.StopRequested)
                {
                    if (connectorModuleStatus == ConnectorModuleStatus.Stopped)
                    {
                        Status = connectorModuleStatus;
                    }
                }
                else if (Status == ConnectorModuleStatus.Starting)
                {
                    if (connectorModuleStatus == ConnectorModuleStatus.LookupInProgress || connectorModuleStatus == ConnectorModuleStatus.Running || connectorModuleStatus == ConnectorModuleStatus.StopRequested || connectorModuleStatus == ConnectorModuleStatus.Stopped)
                    {
                        Status = connectorModuleStatus;
                    }
                }

                // This check runs after the Starting branch, so a move out of Starting is checked
                // here a second time; because the two sets of targets are the same, the outcome
                // does not change.
                if (Status == ConnectorModuleStatus.LookupInProgress || Status == ConnectorModuleStatus.Running)
                {
                    if (connectorModuleStatus == ConnectorModuleStatus.StopRequested || connectorModuleStatus == ConnectorModuleStatus.Stopped || connectorModuleStatus == ConnectorModuleStatus.LookupInProgress || connectorModuleStatus == ConnectorModuleStatus.Running)
                    {
                        Status = connectorModuleStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Process through the overdue polling work queue and dispatch work as it is available.
        /// </summary>
        /// <param name="overdueWork">
        /// </param>
        /// <param name="cancellationToken">
        /// </param>
        protected void DoWork(IEnumerable<OverdueDevicePollingWork> overdueWork, CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(overdueWork, "overdueWork");
            Guard.ArgumentNotNull(cancellationToken, "cancellationToken");

            // CurrentCount is the number of free slots; 100 means no processor call is running.
            Tracer.InfoMsg("Available semaphore count for polling work is {0}", null, workMutex.CurrentCount);
            
            // Process the cache, and pull any overdue work for processing.
            if (overdueWork.Any())
            {
                try
                {
                    Tracer.InfoMsg("Received overdueWork count={0}", null, overdueWork.Count());
                    // One work item can go to several processors, and each processor that accepts
                    // it takes its own slot.
                    foreach (OverdueDevicePollingWork overdueDevicePollingWork in overdueWork)
                    {
                        foreach (IPollingWorkProcessor processor in pollingWorkProcessors)
                        {
                            if (!processor.CanHandle(overdueDevicePollingWork.DevicePollingWorkId))
                            {
                                continue;
                            }

                            // This blocks the polling thread until a slot frees. If the token is
                            // cancelled, it throws, and the catch below logs that as a poller
                            // exception.
                            workMutex.Wait(cancellationToken);

                            // The counter is static, so it sums the work across every DevicePoller
                            // instance in the process.
                            Interlocked.Increment(ref DevicePoller.activeTaskCount);
                            Tracer.VerboseMsg("Active polling tasks = {0}", null, activeTaskCount);

                            // This is set before dispatch, so work whose processor finishes at once
                            // is not left in progress, and once for each processor that accepted it.
                            pollingWorkManager.SetPollingInProgressState(
                                overdueDevicePollingWork.DevicePollingWorkId,
                                overdueDevicePollingWork.DeviceId);

                            // ReSharper disable once MethodSupportsCancellation
                            ProcessPollingWorkWrapperAsync(processor, overdueDevicePollingWork, cancellationToken)
                                .ContinueWith(
                                    this.PostPollingWorkProcessorExceptionLogMessage,
                                    TaskContinuationOptions.OnlyOnFaulted);
                        }
                    }
                }
                catch (Exception pollerException)
                {
                    PostPollerExceptionLogMessage(pollerException);
                }
            }
            else
            {
                Tracer.VerboseMsg("Received overdueWork count=0");
            }

            Tracer.DebugMsg(
                "The semaphore count after adding polling work is {0}",
                null,
                workMutex.CurrentCount);
        }

        /// <summary>
        /// This runs only for faulted tasks. Because the wrapper catches processor exceptions, it
        /// is reached only if the wrapper's own finally block throws.
        /// </summary>
        private void PostPollingWorkProcessorExceptionLogMessage(Task task)
        {
            if (task.Exception != null)
            {
                foreach (Exception e in task.Exception.InnerExceptions)
                {
                    Tracer.WarningMsg("Task exception", e);

                    var logMessage = new ServerLogMessageResponse()
                                         {
                                             ET = "DVPOLL3",
                                             Status = "PollingWorkProcessorException",
                                             Result = "Failed",
                                             Exception = e
                                         };

                    // Queue a ServerLogMessageResponse.
                    this.resultResponder.PostResult(
                        new WorkResult(
                            WorkType.ServerLogMessage,
                            new Dictionary<string, string>(),
                            logMessage));
                }
            }
        }

        private void PostPollerExceptionLogMessage(Exception e)
        {
            Tracer.WarningMsg("An exception occurred when attempting to process polling work", e);

            var logMessage = new ServerLogMessageResponse() { ET = "DVPOLL4", Status = "DevicePollerException", Result = "Failed", Exception = e };

            // Queue a ServerLogMessageResponse.
            this.resultResponder.PostResult(new WorkResult(WorkType.ServerLogMessage, new Dictionary<string, string>(), logMessage));
        }

        /// <summary>
        /// Processes the polling work wrapper async.
        /// </summary>
        /// <param name="processor">
        /// The processor.
        /// </param>
        /// <param name="work">
        /// The work.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// the processor result
        /// </returns>
        protected virtual async Task ProcessPollingWorkWrapperAsync(IPollingWorkProcessor processor, OverdueDevicePollingWork work, CancellationToken cancellationToken)
        {
            try
            {
                await processor.ProcessPollingWorkAsync(work, cancellationToken);
            }
            catch (Exception unhandledException)
            {
                this.PostPollerExceptionLogMessage(unhandledException);
            }
            finally
            {
                // Dispose sets workMutex to null, so a call still running after disposal skips the
                // release instead of failing.
                if (workMutex != null)
                {
                    this.workMutex.Release();
                }
                
                Interlocked.Decrement(ref DevicePoller.activeTaskCount);
            }
        }

        /// <summary>
        /// This uses the current source's token, so StartAsync must run before this is used.
        /// </summary>
        private Task CreateDelayTask(TimeSpan delay)
        {
            return CreateDelayTask(delay, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Virtual, so tests can replace the real waits.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Controlled by caller")]
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }
    }
}
