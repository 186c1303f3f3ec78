/*
 * Keeps a device cache refreshed in response to router events while the module runs. StartAsync
 * subscribes to connector-connected and update-cache events. It returns a task that completes when
 * Stop finishes. OnEvent starts at most one refresh at a time through UpdateDevicesAsync, and
 * drops events that arrive while a refresh is pending. An update-cache event waits one minute
 * before refreshing, and Stop can cancel that wait; a connected event refreshes at once. Stop
 * unsubscribes, cancels the wait and completes the start task, after the running refresh if one is
 * still in progress.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceCacheSynchronizer : IConnectorModule, IDisposable, IEventListener
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DeviceCacheSynchronizer));

        /// <summary>
        /// Wait applied before a refresh triggered by UpdateDeviceCacheEvent; further events
        /// arriving in that window are absorbed by the one pending refresh.
        /// </summary>
        private static readonly TimeSpan Delay = TimeSpan.FromMinutes(1);
        private readonly IDeviceCache cache;
        private readonly ILocalEventRouter eventRouter;
        /// <summary>
        /// Backing value reported by Status only while the start task is still pending.
        /// </summary>
        private ConnectorModuleStatus status;

        /// <summary>
        /// Completed by Stop; its task drives the continuation returned from StartAsync and decides
        /// whether Status reads Stopped.
        /// </summary>
        private TaskCompletionSource<int> taskCompletionSource;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Current or last refresh; volatile because OnEvent writes it and Stop reads it, possibly
        /// from different threads.
        /// </summary>
        private volatile Task updateTask;
        private IEventSubscription statusSubcription;
        private IEventSubscription updateSubscription;


        public DeviceCacheSynchronizer(IDeviceCache cache)
            : this(cache, ConnectorContext.EventRouter)
        {
        }

        internal DeviceCacheSynchronizer(IDeviceCache cache, ILocalEventRouter eventRouter)
        {
            this.cache = cache;
            this.eventRouter = eventRouter;
        }

        public ConnectorModuleStatus Status
        {
            // Before StartAsync, or once Stop has completed the source, Stopped is reported
            // whatever value is stored.
            get { return taskCompletionSource == null || taskCompletionSource.Task.IsCompleted ? ConnectorModuleStatus.Stopped : status; }
            private set
            {
                status = value;
            }
        }

        public Task StartAsync()
        {
            Status = ConnectorModuleStatus.Started;

            taskCompletionSource = new TaskCompletionSource<int>();
            cancellationTokenSource = new CancellationTokenSource();

            // Only the Connected status change is subscribed, so other connector status events never
            // trigger a refresh.
            statusSubcription = eventRouter.SubscribeEvent(this, typeof(ConnectorStatusChangedEvent), EventFilter.Equals("Status", ConnectorStatus.Connected.ToString()));
            updateSubscription = eventRouter.SubscribeEvent(this, typeof(UpdateDeviceCacheEvent));

            // ContinueWith runs on either outcome, so the returned task finishes after Stop
            // completes the source, whether it succeeds or faults.
            return taskCompletionSource.Task.ContinueWith(t =>
            {
                Status = ConnectorModuleStatus.Stopped;
                Tracer.InfoMsg("DeviceCacheSynchronizer Stopped.");
            });
        }

        public void Stop()
        {
            Tracer.InfoMsg("Stopping DeviceCacheSynchronizer.");

            try
            {
                Status = ConnectorModuleStatus.Stopping;

                eventRouter.UnsubscribeEvent(statusSubcription);
                eventRouter.UnsubscribeEvent(updateSubscription);

                // Cancels a refresh that is still in its one-minute wait; the token is not passed
                // to cache.UpdateDevicesAsync, so a refresh already updating runs on.
                cancellationTokenSource.Cancel();

                if (updateTask != null)
                {
                    if (!updateTask.IsCompleted)
                    {
                        // Completion is deferred until the running refresh ends, including when it
                        // ends by cancellation, so the start task does not finish while the cache
                        // is being updated.
                        updateTask.ContinueWith(t => taskCompletionSource.SetResult(0));
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.WarningMsg("DeviceCacheSynchronizer experienced an error. We may not stop correctly.", e);
                // The completion source is faulted here, so the SetResult call after the catch
                // is skipped.
                taskCompletionSource.SetException(e);
                return;
            }

            taskCompletionSource.SetResult(0);
        }

        public void OnEvent(FmsEvent fmsEvent)
        {
            Guard.ArgumentNotNull(fmsEvent, "fmsEvent");

            // Events of any other type pass through both branches below without effect.
            if (updateTask == null || updateTask.IsCompleted)
            {
                if (fmsEvent.GetType() == typeof(ConnectorStatusChangedEvent))
                {
                    Tracer.InfoMsg("Received connector status online event.");
                    updateTask = UpdateDevicesAsync(false);
                }
                else if (fmsEvent.GetType() == typeof(UpdateDeviceCacheEvent))
                {
                    Tracer.InfoMsg("Received update device cache event.");
                    // Passing true selects the delayed path in UpdateDevicesAsync.
                    updateTask = UpdateDevicesAsync(true);
                }
            }
            else
            {
                Tracer.DebugMsg("Ignoring update device cache event while waiting to update.");
            }
        }

        private async Task UpdateDevicesAsync(bool delayed)
        {
            // Dispose sets the source to null, so a refresh started after disposal does nothing.
            if (cancellationTokenSource != null)
            {
                if (delayed)
                {
                    Tracer.DebugMsg("Waiting {0} to update.", null, Delay);
                    // If Stop cancels during this wait, the await throws, the task ends cancelled
                    // and the cache is not updated.
                    await CreateDelayTask(Delay, cancellationTokenSource.Token);
                }

                Status = ConnectorModuleStatus.Working;
                await cache.UpdateDevicesAsync();
                // Not reached if the cache update throws, so Status stays Working until the start
                // task completes.
                Status = ConnectorModuleStatus.Started;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Overridable so the one-minute wait can be replaced, for example by a task that completes
        /// immediately.
        /// </summary>
        protected virtual Task CreateDelayTask(TimeSpan delay, CancellationToken token)
        {
            return Task.Delay(delay, token);
        }
    }
}
