/*
 * Batches work results queued from any thread and posts them to "/ProxyAPI/Work" in a background
 * loop. PostResult only enqueues. StartAsync creates the cancellation source and starts
 * PostResults, which waits Delay whenever the queue is empty and then calls DoPostResultWork for
 * one batch with retries. Stop sets Stopping and cancels the token, which ends a pending wait; the
 * continuation from StartAsync then sets Stopped and makes one last posting pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Connector.Base
{
    public class WorkResultResponder : IWorkResultResponder, IConnectorModule, IDisposable
    {        
        private static readonly ITracer Tracer = IXVEVO.Fms.Common.Diagnostic.InstrumentationFactory.CreateTracer("WorkResultResponder", typeof(WorkResultResponder));
        private readonly ConcurrentQueue<WorkResult> workResults;
        private readonly IFmsJsonClient client;
        private readonly IWorkResultResponderConfig config;
        
        /// <summary>
        /// Created in StartAsync, cancelled by Stop, disposed by Dispose. Both delay helpers read
        /// its Token, so StartAsync must run before the loop waits.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public ConnectorModuleStatus Status
        {
            get;
            private set;
        }

        public WorkResultResponder(IFmsJsonClient client, IWorkResultResponderConfig config)
        {
            this.config = config;
            this.client = client;
            this.workResults = new ConcurrentQueue<WorkResult>();
        }

        private async Task PostResults()
        {   
            while (Status != ConnectorModuleStatus.Stopping)
            {
                if (Status != ConnectorModuleStatus.Stopping)
                {
                    Status = ConnectorModuleStatus.Running;
                }
                
                // Only an empty queue causes a wait; with results pending, the loop posts the next
                // batch at once.
                if (this.workResults.IsEmpty)
                {
                    await this.CreateDelayTask();
                }

                // Checked again because Stop may have run during the wait. A cancelled wait throws
                // instead, which ends the loop and moves on to the continuation in StartAsync.
                if (Status != ConnectorModuleStatus.Stopping)
                {
                    Status = ConnectorModuleStatus.Working;
                    await this.DoPostResultWork();
                }
            }
        }

        private async Task DoPostResultWork()
        {
            List<WorkResult> wr = new List<WorkResult>();
            WorkResult currWorkResult;
            // Takes at most WorkResultLimit results per pass. With the limit of 50 and 120 queued,
            // this pass posts 50 and the next pass takes 50 more without waiting.
            for (int i = 0; i < config.WorkResultLimit && this.workResults.TryDequeue(out currWorkResult); i++)
            {
                wr.Add(currWorkResult);
            }

            if (wr.Any())
            {
                // retryCount runs from 0 to Retries, so Retries 4 gives up to five attempts with a
                // RetryDelay wait between them. A batch that fails every attempt is not put back
                // on the queue.
                for (int retryCount = 0; retryCount <= config.Retries; retryCount++)
                {
                    try
                    {
                        if (retryCount > 0)
                        {
                            Tracer.WarningMsg("Retry posting {0} work results.", (Exception) null, wr.Count());
                        }
                        else
                        {
                            Tracer.InfoMsg("Posting {0} work results.", (Exception) null, wr.Count());
                        }
                        
                        await this.client.PostAsync("/ProxyAPI/Work", wr);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Tracer.ErrorMsg("Exception while posting work results.", ex);
                    }

                    if (retryCount != config.Retries)
                    {
                        await this.CreateRetryDelayTask();
                    }
                }
            }
        }

        public void PostResult(WorkResult workResult)
        {
            this.workResults.Enqueue(workResult);
        }

        public Task StartAsync()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            Status = ConnectorModuleStatus.Starting;

            // ContinueWith runs whether PostResults ends normally, faulted or cancelled, so the
            // final pass still happens after Stop. Wait blocks until that single batch of at most
            // WorkResultLimit results is done.
            return PostResults().ContinueWith((t) =>
            {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.DebugMsg("Last attempt to post results before stopping");
                this.DoPostResultWork().Wait();

                Tracer.InfoMsg("WorkResultResponder Stopped.");
            });
        }

        public virtual void Stop()
        {
            Tracer.InfoMsg("Stopping WorkResultResponder.");
            try
            {
                // Stopping is set before Cancel, so a loop that is busy posting sees it at its
                // next check and exits.
                Status = ConnectorModuleStatus.Stopping;
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                }
            }
            catch (Exception ex)
            {
                Tracer.WarningMsg("WorkResultResponder experienced an error. We may not stop correctly.", ex);
            }
        }

        protected virtual Task CreateDelayTask()
        {
            return Task.Delay(config.Delay, cancellationTokenSource.Token);
        }

        protected virtual Task CreateRetryDelayTask()
        {
            return Task.Delay(config.RetryDelay, cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Dispose(); // Disposable Object is created in StartAsync() method
                this.cancellationTokenSource = null;
            }
        }
    }
}
