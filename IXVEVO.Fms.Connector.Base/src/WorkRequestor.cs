using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Asks the cloud for work ("/ProxyAPI/Work") every Interval, and at once on a
    /// RequestWorkEvent, while the connector is registered, and hands each work item to the
    /// handler of its work type. The handlers post their own results through the work result
    /// responder. A failed request waits RequestBackOffValue longer; a 401 means the cloud no
    /// longer knows the connector, which is then unregistered.
    /// </summary>
    public class WorkRequestor : IConnectorModule, IEventListener
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("WorkRequestor", typeof(WorkRequestor));
        private readonly IFmsJsonClient client;
        private readonly IWorkRequestorConfig config;
        private readonly IWorkHandler[] handlers;
        /// <summary>
        /// Starts at 0, and each RequestWorkEvent adds one. Several events before a wait cut that
        /// many following waits short.
        /// </summary>
        private readonly SemaphoreSlim requestWork = new SemaphoreSlim(0);
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Handlers are shared across all work items and may run at the same time.
        /// </summary>
        public WorkRequestor(IFmsJsonClient client, IWorkRequestorConfig config, IWorkHandler[] handlers)
        {
            Guard.ArgumentNotNull(client, "client");
            Guard.ArgumentNotNull(config, "config");
            Guard.ArgumentNotNull(handlers, "handlers");
            this.client = client;
            this.config = config;
            this.handlers = handlers;
        }

        public ConnectorModuleStatus Status { get; private set; }

        public Task StartAsync()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            Status = ConnectorModuleStatus.Starting;
            // Subscribed before the loop starts, so an event during StartupDelay ends that delay
            // early.
            ConnectorContext.EventRouter.SubscribeEvent(this, typeof(RequestWorkEvent));

            // The loop ends only through cancellation. The continuation then marks the module
            // Stopped.
            return RequestWorkAsync(this.cancellationTokenSource.Token).ContinueWith(t =>
            {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("WorkRequestor Stopped.");
            });
        }

        public void Stop()
        {
            Tracer.InfoMsg("Stopping WorkRequestor.");
            Status = ConnectorModuleStatus.Stopping;
            ConnectorContext.EventRouter.UnsubscribeEvent(this, typeof(RequestWorkEvent));
            // Cancelling ends the current wait at once.
            this.cancellationTokenSource?.Cancel();
        }

        public void OnEvent(FmsEvent fmsEvent)
        {
            var requestWorkEvent = fmsEvent as RequestWorkEvent;
            if (requestWorkEvent != null)
            {
                Tracer.DebugMsg("Asking for work now, reason={0}", null, requestWorkEvent.Reason);
                this.requestWork.Release();
            }
        }

        private async Task RequestWorkAsync(CancellationToken token)
        {
            Status = ConnectorModuleStatus.Running;
            await WaitAsync(config.StartupDelay, token);
            while (!token.IsCancellationRequested)
            {
                var wait = config.Interval;
                // While unregistered, nothing is requested; the loop only waits Interval.
                if (config.IsRegistered)
                {
                    Status = ConnectorModuleStatus.Working;
                    try
                    {
                        // Invariant culture keeps the digits ASCII, for example "?limit=10". A
                        // null reply counts as no work.
                        var work = await client.GetAsync<List<Work>>("/ProxyAPI/Work?limit=" + config.WorkLimit.ToString(CultureInfo.InvariantCulture));
                        foreach (var item in work ?? new List<Work>())
                        {
                            Dispatch(item, token);
                        }
                    }
                    catch (FmsJsonClientException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Tracer.WarningMsg("The cloud refused the connector's credentials; unregistering.", ex);
                        // This path waits only the normal Interval, with no back-off.
                        config.Unregister();
                    }
                    catch (Exception ex)
                    {
                        Tracer.ErrorMsg("Exception while asking for work.", ex);
                        // For example, Interval 30 s plus RequestBackOffValue 60 s gives a 90 s
                        // wait before the next try.
                        wait += config.RequestBackOffValue;
                    }

                    Status = ConnectorModuleStatus.Running;
                }

                await WaitAsync(wait, token);
            }
        }

        /// <summary>
        /// Runs the handler whose WorkType matches the work's, without waiting for it; a handler
        /// that throws is traced and the other work goes on.
        /// </summary>
        private void Dispatch(Work work, CancellationToken token)
        {
            // Compares the WorkType's string form without regard to case. If two handlers share a
            // type, the first one in the array wins.
            var handler = handlers.FirstOrDefault(h => string.Equals(h.WorkType.ToString(), work.WorkType, StringComparison.OrdinalIgnoreCase));
            if (handler == null)
            {
                Tracer.WarningMsg("No work handler for WorkType={0}.", null, work.WorkType);
                return;
            }

            Tracer.DebugMsg("Handing work of WorkType={0} to {1}.", null, work.WorkType, handler.GetType().Name);
            // Not awaited: the loop moves on at once. OnlyOnFaulted guarantees t.Exception is not
            // null here.
            Task.Run(() => handler.HandleAsync(work, token), token).ContinueWith(
                t => Tracer.ErrorMsg("Work handler for WorkType={0} failed.", t.Exception.GetBaseException(), work.WorkType),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Waits the span, or less when a RequestWorkEvent comes or Stop is called.
        /// </summary>
        private async Task WaitAsync(TimeSpan span, CancellationToken token)
        {
            try
            {
                // Returns false on timeout and true on a release. Cancellation is caught, so the
                // loop sees the token and exits.
                await this.requestWork.WaitAsync(span, token);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            this.cancellationTokenSource?.Dispose();
            this.requestWork.Dispose();
        }
    }
}
