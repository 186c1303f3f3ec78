/*
 * Receives telemetry event notifications, checks each against its stored subscription, and
 * forwards events not yet received to the alert pump while recording the newest sequence number in
 * the repository. ValidateSubscriptionAndQueueForCloud takes a master lock to find or create a
 * reference-counted SyncData entry, then waits on that entry's semaphore, so notifications for one
 * subscription run one at a time while other subscriptions proceed. Afterwards it retakes the
 * master lock to decrement the count and drop the entry at zero. Before pumping the payload,
 * missing sequence numbers are fetched from the telemetry service through Attempt, which retries a
 * failed call after a delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.Common;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient.V1;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Alerts.TelemetryEventReceiver
{
    public class TelemetryEventReceiverLogic : ITelemetryEventReceiverLogic, IDisposable
    {
        private readonly IAlertNotificationPump alertNotificationPump;
        private readonly ISubscriptionRepository subscriptionRepo;
        private readonly ITelemetryClientFactory clientWrapper;
        /// <summary>
        /// Static, so the internal Tracer setter replaces the tracer for every instance, not just
        /// this one.
        /// </summary>
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(TelemetryEventReceiverLogic));
        /// <summary>
        /// Passed to Attempt as the number of tries: one call plus at most one retry.
        /// </summary>
        private const int MaxRetry = 2;
        /// <summary>
        /// Delay in milliseconds between a failed service call and its retry; the internal WaitTime
        /// setter can change it.
        /// </summary>
        private int waitTime = 60000;
        /// <summary>
        /// Guards every read and write of the synchronizer dictionary and of the counts stored in
        /// it.
        /// </summary>
        private SemaphoreSlim masterLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by subscription id; an entry stays while its NumConcurrentThreads count is above
        /// zero.
        /// </summary>
        private readonly Dictionary<string, SyncData> synchronizer = new Dictionary<string, SyncData>();

        internal int ActiveSubscriptionCount => this.synchronizer.Count;
        internal int WaitTime { set { this.waitTime = value; } }
        internal ITracer Tracer { set { tracer = value; } }

        public TelemetryEventReceiverLogic(ISubscriptionRepository subscriptionRepo, IAlertNotificationPump alertNotificationPump, ITelemetryClientFactory clientWrapper)
        {
            // Checks the static tracer, which may have been replaced through the Tracer setter.
            Guard.ArgumentNotNull(tracer, "tracer");
            Guard.ArgumentNotNull(subscriptionRepo, "subscriptionRepo");
            Guard.ArgumentNotNull(alertNotificationPump, "alertNotificationPump");
            Guard.ArgumentNotNull(clientWrapper, "clientWrapper");
            this.subscriptionRepo = subscriptionRepo;
            this.alertNotificationPump = alertNotificationPump;
            this.clientWrapper = clientWrapper;
        }

        /// <summary>
        /// A null or empty token is always rejected; otherwise the token must match the
        /// repository's token exactly, with case-sensitive ordinal comparison.
        /// </summary>
        public bool ValidateAuthToken(string payloadToken)
        {
            return !string.IsNullOrEmpty(payloadToken)
                && payloadToken.Equals(this.subscriptionRepo.AuthenticationToken);
        }

        /// <summary>
        /// Once the argument checks pass, exceptions, including cancellation while waiting on a
        /// lock, are caught and logged instead of reaching the caller.
        /// </summary>
        public async Task ValidateSubscriptionAndQueueForCloud(EventNotification notification, CancellationToken shutdown)
        {
            Guard.ArgumentNotNull(notification, "notification");
            Guard.ArgumentNotNull(shutdown, "shutdown");
            try
            {
                if (shutdown.IsCancellationRequested)
                {
                    tracer.InfoMsg("Cancellation was requested - returning");
                    return;
                }
                SyncData syncData = null;
                // Acquired before the try block, so the finally below releases the lock only when
                // it is actually held.
                await this.masterLock.WaitAsync(shutdown);
                try
                {
                    if (shutdown.IsCancellationRequested)
                    {
                        tracer.InfoMsg("Cancellation was requested - returning");
                        return;
                    }
                    tracer.DebugMsg("[Sync] Synchronizer master lock acquired");
                    // The first caller creates the entry with a count of 1; each concurrent caller
                    // adds one. For example, three overlapping notifications for one subscription
                    // raise the count to 3, and the third to finish removes the entry.
                    if (!this.synchronizer.ContainsKey(notification.SubscriptionId))
                    {
                        this.synchronizer.Add(
                            notification.SubscriptionId,
                            new SyncData
                            {
                                SubscriptionId = notification.SubscriptionId,
                                NumConcurrentThreads = 1,
                                SubscriptionMutex = new SemaphoreSlim(1, 1),
                            });
                    }
                    else
                    {
                        this.synchronizer[notification.SubscriptionId].NumConcurrentThreads++;
                    }
                    // Kept in a local variable so the per-subscription wait below can happen
                    // without holding the master lock.
                    syncData = this.synchronizer[notification.SubscriptionId];
                }
                catch (Exception e)
                {
                    // Cancellation is logged at info level and any other exception as critical;
                    // the other catch blocks follow the same pattern.
                    if (shutdown.IsCancellationRequested)
                    {
                        tracer.InfoMsg("Cancellation was requested");
                    }
                    else
                    {
                        tracer.CriticalMsg("Exception occured while processing event", e);
                    }
                }
                finally
                {
                    tracer.DebugMsg("[Sync] Synchronizer master lock released");
                    this.masterLock.Release();
                }
                // Waiting outside the master lock means a slow subscription blocks only its own
                // notifications.
                await syncData.SubscriptionMutex.WaitAsync(shutdown);
                try
                {
                    if (shutdown.IsCancellationRequested)
                    {
                        tracer.InfoMsg("Cancellation was requested - returning");
                        return;
                    }
                    tracer.DebugMsg($"[Sync] Lock acquired for subscription notification.SubscriptionId {notification.SubscriptionId}");
                    // The lookup runs under the subscription's semaphore, so reading
                    // LastSequenceNumberReceived and the updates that follow cannot interleave
                    // with another notification for the same subscription.
                    SubscriptionInfo subscriptionInfo = this.subscriptionRepo.GetSubscription(notification.SubscriptionId);
                    if (subscriptionInfo == null)
                    {
                        tracer.ErrorMsg($"Missing subscription for sub Id : {notification.SubscriptionId}");
                    }
                    else if (!string.Equals(subscriptionInfo.EventType, notification.EventType))
                    {
                        tracer.ErrorMsg($"Event type mismatch for sub Id : {notification.SubscriptionId}");
                    }
                    else
                    {
                        await this.ProcessEventNotification(notification, subscriptionInfo, shutdown);
                    }
                }
                catch (Exception e)
                {
                    if (shutdown.IsCancellationRequested)
                    {
                        tracer.InfoMsg("Cancellation was requested");
                    }
                    else
                    {
                        tracer.CriticalMsg("Exception occured while processing event", e);
                    }
                }
                finally
                {
                    // Callers increment the count under this same lock before waiting, so once it
                    // drops to zero no other caller holds the entry, and it can be disposed and
                    // removed in this critical section.
                    await this.masterLock.WaitAsync(shutdown);
                    try
                    {
                        if (this.synchronizer.ContainsKey(notification.SubscriptionId))
                        {
                            this.synchronizer[notification.SubscriptionId].NumConcurrentThreads--;
                            tracer.DebugMsg($"[Sync] Lock released for subscription notification.SubscriptionId {notification.SubscriptionId}");
                            this.synchronizer[notification.SubscriptionId].SubscriptionMutex.Release();
                            if (this.synchronizer[notification.SubscriptionId].NumConcurrentThreads <= 0)
                            {
                                this.synchronizer[notification.SubscriptionId].Dispose();
                                this.synchronizer.Remove(notification.SubscriptionId);
                                tracer.DebugMsg($"[Sync] Removed {notification.SubscriptionId} from Dictionary");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (shutdown.IsCancellationRequested)
                        {
                            tracer.InfoMsg("Cancellation was requested");
                        }
                        else
                        {
                            tracer.CriticalMsg("Exception occured while processing event", e);
                        }
                    }
                    finally
                    {
                        this.masterLock.Release();
                    }
                }
            }
            catch (Exception e)
            {
                if (shutdown.IsCancellationRequested)
                {
                    tracer.InfoMsg("Cancellation was requested");
                }
                else
                {
                    tracer.CriticalMsg("Exception occured while processing event", e);
                }
            }
        }

        /// <summary>
        /// A null Events list ends processing without touching the repository or the pump.
        /// </summary>
        private async Task ProcessEventNotification(EventNotification notification, SubscriptionInfo subscriptionInfo, CancellationToken shutdown)
        {
            tracer.DebugMsg("Process Notification Data Start");
            if (notification.Events == null)
            {
                tracer.DebugMsg($"Events array is empty for : {notification.SubscriptionId}");
                return;
            }
            if (shutdown.IsCancellationRequested)
            {
                tracer.InfoMsg("Cancellation was requested - returning");
                return;
            }
            // Distinct sequence numbers, in the order they first appear in the payload.
            var incomingEventNumbers = notification.Events
                .DistinctBy(x => x.SequenceNumber)
                .Select(x => x.SequenceNumber)
                .ToList();
            // If last sent sequence number is 0 (no event received yet) we do not have events prior to incoming events to local queue/clound publisher
            if (subscriptionInfo.LastSequenceNumberReceived == 0)
            {
                // Sorting puts the highest number last, which is the one UpdateRepoAndPump stores;
                // the pump receives notification.Events as given.
                incomingEventNumbers.Sort();
                this.UpdateRepoAndPump(notification.SubscriptionId, incomingEventNumbers, notification.Events);
                return;
            }
            // Take last sent event sequence id and compare with event sequence id in received array
            var lastSequenceReceivedPreviously = subscriptionInfo.LastSequenceNumberReceived;
            // Keeps only numbers newer than the stored one. For example, with a stored 10 and
            // incoming [14, 11, 12, 9], this gives [14, 11, 12], which is sorted to [11, 12, 14].
            var distinctSequenceNumbers = incomingEventNumbers.Distinct().Where(x => x > lastSequenceReceivedPreviously).ToList(); //received after last sent
            distinctSequenceNumbers.Sort();
            // When every incoming number has already been received, nothing is fetched or pumped.
            if (distinctSequenceNumbers.Count <= 0)
            {
                return;
            }
            // Awaited first so that recovered events are enqueued ahead of the payload's own
            // events. With stored 10 and [11, 12, 14], no gap exists before 11, and 13 is fetched
            // as an in-payload gap.
            await this.IdentifyMissingEventsAndInvokeTelemetryService(
                notification.SubscriptionId,
                lastSequenceReceivedPreviously,
                distinctSequenceNumbers,
                notification.BaseUrl,
                notification.EventType,
                shutdown);
            // Forwards one event per new sequence number, in payload order; the repository
            // receives the highest new number, such as 14 after the fetch of 13 has recorded 13.
            this.UpdateRepoAndPump(
                notification.SubscriptionId,
                distinctSequenceNumbers,
                notification.Events?.Where( x => distinctSequenceNumbers.Contains(x.SequenceNumber))?.DistinctBy(x => x.SequenceNumber).ToList() ?? new List<TelemetryEventV1>());
        }

        /// <summary>
        /// Expects a non-empty, ascending incomingEventNumbers list. If the base URL or event type
        /// is missing, both gap fetches are skipped, but the caller still pumps the payload.
        /// </summary>
        private async Task IdentifyMissingEventsAndInvokeTelemetryService(string subscriptionId, int lastSequenceReceivedPreviously, List<int> incomingEventNumbers, Uri baseUri, string eventType, CancellationToken shutdown)
        {
            // sanity
            if (baseUri == null || string.IsNullOrEmpty(eventType))
            {
                tracer.ErrorMsg($"Invalid Base Url : {baseUri} or resource: {eventType}");
                return;
            }
            if (shutdown.IsCancellationRequested)
            {
                tracer.InfoMsg("Cancellation was requested - returning");
                return;
            }
            // A client is created for each call, from the notification's base URL.
            var client = this.clientWrapper.CreateClient(baseUri);
            if (client == null)
            {
                tracer.CriticalMsg("Telemetry service client can't be created");
                return;
            }
            // The list is sorted, so the first element is the smallest new sequence number.
            var firstSequenceReceivedNow = incomingEventNumbers.First();
            // Call Api and Check Response
            await this.HandleGapsBetweenLastSequenceAndFirstSequenceInPayload(
                client,
                lastSequenceReceivedPreviously,
                firstSequenceReceivedNow,
                eventType,
                subscriptionId,
                shutdown);
            await this.HandleGapsInCurrentEventNotificationPayload(
                client,
                firstSequenceReceivedNow,
                eventType,
                subscriptionId,
                incomingEventNumbers,
                shutdown);
        }

        private async Task HandleGapsBetweenLastSequenceAndFirstSequenceInPayload(ITelemetryServiceClientV1 client, int lastSequenceReceivedPreviously, int firstSequenceReceivedNow, string eventType, string subscriptionId, CancellationToken shutdown)
        {
            if (shutdown.IsCancellationRequested)
            {
                tracer.InfoMsg("Cancellation was requested - returning");
                return;
            }
            // check no more missing events by comparing first seq number arrived from Now and Last Seq number processed
            if (firstSequenceReceivedNow != lastSequenceReceivedPreviously + 1)
            {
                var start_and_end = new List<int>() { lastSequenceReceivedPreviously, firstSequenceReceivedNow };
                // Lists the numbers strictly between the two ends. For example, last 10 and first
                // 14 give Range(10, 5) = 10..14; removing 10 and 14 leaves [11, 12, 13].
                var range = Enumerable.Range(start_and_end.First(), start_and_end.Last() - start_and_end.First() + 1)
                    .Except(start_and_end)
                    .ToList(); // get sequence in between last processed and current first recieved
                tracer.DebugMsg($"Missing sequence numbers with respect to last received events, Last sequence : {lastSequenceReceivedPreviously} and incoming sequence start: {firstSequenceReceivedNow}");
                // Several missing numbers use the range request; a single one, such as 11 between
                // 10 and 12, uses the specific-event request.
                if (range.Count > 1) //we have more than one missing seqence number in between last processed and current first recieved
                {
                    await Attempt(
                        async () =>
                        {
                            bool returnValue = true;
                            // Asks for the span from lastSequenceReceivedPreviously + 1 to
                            // firstSequenceReceivedNow - 1.
                            var telemetryResp = await client.GetEventHistoryByResourceAsync(eventType, shutdown, lastSequenceReceivedPreviously + 1, firstSequenceReceivedNow - 1);
                            if (telemetryResp != null && telemetryResp.StatusCode == TelemetryStatusCode.Success && telemetryResp.Response?.EventData != null)
                            {
                                // The repository records range.Last(), which is
                                // firstSequenceReceivedNow - 1, whichever events the service
                                // returned.
                                this.UpdateRepoAndPump(subscriptionId, range, telemetryResp.Response.EventData); // push events well ordered in the middle
                            }
                            else
                            {
                                // A false result makes Attempt wait waitTime and try once more;
                                // after the final failure the gap is not requested again.
                                returnValue = false;
                            }
                            return returnValue;
                        },
                        MaxRetry,
                        this.waitTime);
                }
                else
                {
                    await Attempt(
                        async () =>
                        {
                            bool returnValue = true;
                            var telemetryResp = await client.GetSpecificEventHistoryByResourceAsync(eventType, new HashSet<int>(range), shutdown);
                            // When the response does not hold exactly one entry, returnValue stays
                            // true and no retry happens.
                            if (telemetryResp.Count == 1)
                            {
                                if (telemetryResp.First().Value != null
                                    && telemetryResp.First().Value.StatusCode == TelemetryStatusCode.Success)
                                {
                                    this.UpdateRepoAndPump(subscriptionId, range, new List<TelemetryEventV1> { telemetryResp.First().Value.Response.EventData }); // push event well ordered in the middle
                                }
                                else
                                {
                                    returnValue = false;
                                }
                            }

                            return returnValue;
                        },
                        MaxRetry,
                        this.waitTime);
                }
            }
        }

        private async Task HandleGapsInCurrentEventNotificationPayload(ITelemetryServiceClientV1 client, int firstSequenceReceivedNow, string eventType, string subscriptionId, List<int> incomingEventNumbers, CancellationToken shutdown)
        {
            if (shutdown.IsCancellationRequested)
            {
                tracer.InfoMsg("Cancellation was requested - returning");
                return;
            }
            // Numbers missing inside the payload's own span. For example, [11, 12, 14] gives
            // Range(11, 4) = 11..14 minus the payload, which leaves [13].
            var gaps = Enumerable.Range(incomingEventNumbers.First(), incomingEventNumbers.Last() - incomingEventNumbers.First() + 1).Except(incomingEventNumbers).ToList();
            if (gaps.Count > 0)
            {
                tracer.DebugMsg($"Trying to retrieve missing events " +
                                $"for sequence numbers: {string.Join(",", gaps.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToArray())}" +
                                $" and incoming sequence start: {firstSequenceReceivedNow}");

                await Attempt(
                    async () =>
                    {
                        var respHashtable = await client.GetSpecificEventHistoryByResourceAsync(eventType, new HashSet<int>(gaps), shutdown);
                        // Keeps the event data from successful responses only.
                        var resp = respHashtable
                            .Where(x => x.Value != null && x.Value.StatusCode == TelemetryStatusCode.Success)
                            .Select(y => y.Value.Response?.EventData)
                            .ToList();
                        // Taken from the returned events in enumeration order, so the repository
                        // records the last number in that order.
                        var returnedSequenceNumbers = resp.Select(x => x.SequenceNumber).ToList();
                        if (returnedSequenceNumbers.Count > 0)
                        {
                            this.UpdateRepoAndPump(subscriptionId, returnedSequenceNumbers, resp);
                        }
                        // Any failed or null entry makes the whole attempt count as failed; the
                        // retry requests the full gap list again.
                        return respHashtable.All(x => x.Value?.StatusCode == TelemetryStatusCode.Success);
                    },
                    MaxRetry,
                    this.waitTime);
            }
        }

        /// <summary>
        /// seqNumbers must be non-empty, with the number to record last. The repository is updated
        /// before the events are enqueued.
        /// </summary>
        private void UpdateRepoAndPump(string subscriptionId, List<int> seqNumbers, List<TelemetryEventV1> eventData)
        {
            this.subscriptionRepo.AddSequenceNumbers(subscriptionId, seqNumbers.Last());
            this.alertNotificationPump.EnqueueEvents(eventData);
        }

        /// <summary>
        /// Calls the action up to tries times and stops at the first true. It waits only between
        /// calls, never after the last one. With tries = 2: fail, wait, call again, then stop
        /// whatever the result. If tries is 0 or less, the action never runs. Exceptions from the
        /// action propagate without a retry, and the delay is not tied to the shutdown token.
        /// </summary>
        public static async Task Attempt(Func<Task<bool>> processingAction, int tries, int waitInMilliseconds)
        {
            if (processingAction == null)
            {
                throw new ArgumentNullException(nameof(processingAction));
            }
            for (var i = 0; i < tries; i++)
            {
                if (await processingAction.Invoke() || i == tries - 1)
                {
                    break;
                }
                await Task.Delay(waitInMilliseconds);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }
            // Setting masterLock to null after disposal makes a repeated Dispose call do nothing.
            if (this.masterLock != null)
            {
                this.masterLock.Dispose();
                this.masterLock = null;
            }
        }
    }
}
