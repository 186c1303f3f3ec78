/*
 * Keeps DevicePollingState objects in memory, keyed by the pair of polling work id and device id.
 * It acts as a repository whose async methods finish synchronously with completed tasks, and
 * exceptions inside them come back as faulted tasks rather than being thrown. Stale entries are
 * removed by mark and sweep: SetAllTouchedStatesAsync(false) clears every flag, SaveAsync marks
 * each saved entry, and DeleteUntouchedRecordsAsync drops whatever stayed unmarked. For one poll,
 * GetOverdueWorkAsync picks due states, SetPollingInProgressState hides a state from further
 * picks, and then ResetStateAfterSuccessfulPoll or SetupRetryPollingWork clears that flag and sets
 * the next run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class DevicePollingStateCache : IDevicePollingStateRepository
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DevicePollingStateCache", typeof(DevicePollingStateCache));

        /// <summary>
        /// Values wrap the caller's DevicePollingState objects themselves, so changes made through
        /// a returned state are changes to the cached entry.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<long, long>, DevicePollingStateState> stateCache = new ConcurrentDictionary<Tuple<long, long>, DevicePollingStateState>();

        /// <summary>
        /// Pairs a cached state with the flag used by the mark-and-sweep cleanup. A new wrapper
        /// starts as touched, so a freshly saved entry survives the next sweep.
        /// </summary>
        private class DevicePollingStateState
        {
            public DevicePollingStateState(DevicePollingState state)
            {
                WasTouched = true;
                this.DevicePollingState = state;
            }
            public bool WasTouched { get; set; }
            public DevicePollingState DevicePollingState { get; private set; }
        }

        /// <summary>
        /// The null check runs before the try block, so a null argument throws directly instead of
        /// producing a faulted task.
        /// </summary>
        public Task SaveAsync(DevicePollingState pollingState, bool resetState)
        {
            Guard.ArgumentNotNull(pollingState, "pollingState");

            TaskCompletionSource<object> result = new TaskCompletionSource<object>();

            try
            {
                Tracer.DebugMsg("SaveAsync - Saving the device polling state for devicePollingWorkId={0} device={1} interval={2}", null,
                                pollingState.DevicePollingWorkId, pollingState.DeviceId, pollingState.IntervalInSeconds);

                var deviceWorkTuple = Tuple.Create(pollingState.DevicePollingWorkId, pollingState.DeviceId);
                // The new wrapper is built even when the key already exists, and is then
                // discarded. For an existing key, the passed object is not stored; only its
                // interval is copied into the cached state. Under concurrent updates,
                // ConcurrentDictionary may run the update delegate more than once.
                stateCache.AddOrUpdate(deviceWorkTuple, new DevicePollingStateState(pollingState), (existingKey, currentValue) =>
                {
                    // There's an existing entry.
                    if (resetState)
                    {
                        Tracer.DebugMsg("Resetting the state for device={0} devicePollingWorkId={1}", null, pollingState.DeviceId, pollingState.DevicePollingWorkId);
                        // A reset forgets any earlier success and makes the entry due immediately.
                        currentValue.DevicePollingState.RetryCount = 0;
                        currentValue.DevicePollingState.LastSuccessfulPollingTime = null;
                        currentValue.DevicePollingState.NextPollingTime = DateTime.Now;
                        currentValue.DevicePollingState.PollingIntervalStartTime = DateTime.Now;
                    }
                    else
                    {
                        // Update the interval only if it's time to run the device polling work. Let the current state take
                        // care of it.
                        if ((currentValue.DevicePollingState.IntervalInSeconds != pollingState.IntervalInSeconds) &&
                                (currentValue.DevicePollingState.RetryCount == 0) && (currentValue.DevicePollingState.LastSuccessfulPollingTime != null))
                        {
                            // if the device successfully polled for the first time, update the next polling time to be last successful polling + the new interval
                            // if the device has been retrying (the first successful poll has not happened), process the next retry attempt with current values
                            currentValue.DevicePollingState.NextPollingTime = currentValue.DevicePollingState.LastSuccessfulPollingTime.Value.AddSeconds(pollingState.IntervalInSeconds);
                            Tracer.InfoMsg("Update the state for device={0} devicePollingWorkId={1} retryCount={2} currentIntervalInSec={3} nextPollingTime={4}", null,
                                           pollingState.DeviceId, pollingState.DevicePollingWorkId, currentValue.DevicePollingState.RetryCount, currentValue.DevicePollingState.IntervalInSeconds,
                                           currentValue.DevicePollingState.NextPollingTime);
                        }
                        else
                        {
                            Tracer.DebugMsg("Did not update the next polling time for device={0} devicePollingWorkId={1} retryCount={2} currentIntervalInSec={3}", null,
                                pollingState.DeviceId, pollingState.DevicePollingWorkId, currentValue.DevicePollingState.RetryCount, currentValue.DevicePollingState.IntervalInSeconds);
                        }
                    }
                    // Applied in every branch, so the next successful poll schedules with the new
                    // interval.
                    currentValue.DevicePollingState.IntervalInSeconds = pollingState.IntervalInSeconds;
                    currentValue.WasTouched = true;
                    return currentValue;
                });
            }
            catch (Exception e)
            {
                result.SetException(e);
                return result.Task;
            }

            result.SetResult(null);

            return result.Task;
        }

        /// <summary>
        /// Passing false starts a sweep; passing true marks every entry as kept.
        /// </summary>
        public Task SetAllTouchedStatesAsync(bool wasTouched)
        {
            TaskCompletionSource<object> result = new TaskCompletionSource<object>();

            try
            {
                Tracer.DebugMsg("SetAllTouchedStatesAsync - Setting all state records to the untouched state.");

                foreach (var item in this.stateCache.Values)
                {
                    item.WasTouched = wasTouched;
                }
            }
            catch (Exception e)
            {
                result.SetException(e);
                return result.Task;
            }

            result.SetResult(null);

            return result.Task;
        }

        public Task DeleteUntouchedRecordsAsync()
        {
            TaskCompletionSource<object> result = new TaskCompletionSource<object>();

            try
            {
                Tracer.DebugMsg("SetAllTouchedStatesAsync - Setting all state records to the untouched state.");

                // ConcurrentDictionary.Values returns a snapshot, so removing entries inside this
                // loop does not disturb the enumeration.
                foreach (var item in this.stateCache.Values)
                {
                    if (!item.WasTouched)
                    {
                        // Not touched, remove it
                        DevicePollingStateState state;
                        stateCache.TryRemove(Tuple.Create(item.DevicePollingState.DevicePollingWorkId, item.DevicePollingState.DeviceId), out state);
                    }
                }
            }
            catch (Exception e)
            {
                result.SetException(e);
                return result.Task;
            }

            result.SetResult(null);

            return result.Task;
        }

        public Task<DevicePollingState> GetByIdsAsync(long devicePollingWorkId, long deviceId)
        {
            DevicePollingState resultState;
            TaskCompletionSource<DevicePollingState> result = new TaskCompletionSource<DevicePollingState>();

            try
            {
                Tracer.DebugMsg("GetByIdsAsync - Getting the device polling state for devicePollingWorkId=" + devicePollingWorkId + " and device=" + deviceId);

                DevicePollingStateState state;
                this.stateCache.TryGetValue(Tuple.Create(devicePollingWorkId, deviceId), out state);
                // A missing key yields a completed task with a null result, not a fault.
                resultState = state == null ? null : state.DevicePollingState;
            }
            catch (Exception e)
            {
                result.SetException(e);
                return result.Task;
            }

            result.SetResult(resultState);

            return result.Task;
        }

        /// <summary>
        /// Returns up to the requested count of states that are not in progress and whose next
        /// polling time is null or not later than the time captured once at entry. Results are
        /// ordered earliest first, with null times ahead of all others. Example: due states at T
        /// minus 5 s, null and T minus 60 s with a count of 2 yield the null one, then T minus 60
        /// s. A count of 0 gives an empty list, and a negative count makes GetRange throw, which
        /// faults the task.
        /// </summary>
        public Task<IList<DevicePollingState>> GetOverdueWorkAsync(int numberOfRecordsToRetrieve)
        {
            DateTime nowDateTime = DateTime.Now;

            IList<DevicePollingState> results;
            TaskCompletionSource<IList<DevicePollingState>> result = new TaskCompletionSource<IList<DevicePollingState>>();

            try
            {
                Tracer.VerboseMsg("GetOverdueWorkAsync - Getting earliest " + numberOfRecordsToRetrieve + " records of overdue work.");

                var list = new List<DevicePollingState>();

                foreach (var item in this.stateCache)
                {
                    string nextPollingTimeAsString = item.Value.DevicePollingState.NextPollingTime == null ? "null" : item.Value.DevicePollingState.NextPollingTime.Value.ToUniversalTime().ToString(CultureInfo.InvariantCulture);
                    Tracer.VerboseMsg("Evaluate state utc nextpollingtime={0} device={1} devicePollingWorkId={2}", null,
                                  nextPollingTimeAsString, item.Value.DevicePollingState.DeviceId, item.Value.DevicePollingState.DevicePollingWorkId);

                    if (!item.Value.DevicePollingState.PollingIsInProgress)
                    {
                        if ((item.Value.DevicePollingState.NextPollingTime == null) || (item.Value.DevicePollingState.NextPollingTime <= nowDateTime))
                        {
                            Tracer.InfoMsg("Adding polling work for device={0} devicePollingWorkId={1}", null, item.Value.DevicePollingState.DeviceId, item.Value.DevicePollingState.DevicePollingWorkId);
                            list.Add(item.Value.DevicePollingState);
                        }
                    }
                }

                list.Sort((state1, state2) =>
                {
                    if ((state1.NextPollingTime == null) && (state2.NextPollingTime == null)) return 0;
                    if (state1.NextPollingTime == null) return -1;
                    if (state2.NextPollingTime == null) return 1;
                    return state1.NextPollingTime.Value.CompareTo(state2.NextPollingTime.Value);
                });

                results = list.GetRange(0, numberOfRecordsToRetrieve > list.Count ? list.Count : numberOfRecordsToRetrieve);
            }
            catch (Exception e)
            {
                result.SetException(e);
                return result.Task;
            }

            result.SetResult(results);

            return result.Task;
        }

        /// <summary>
        /// A missing key only logs a warning; no entry is created.
        /// </summary>
        public void ResetStateAfterSuccessfulPoll(long devicePollingWorkId, long deviceId)
        {
            DevicePollingState state = this.TryGetValue(devicePollingWorkId, deviceId);
            if (state != null)
            {
                state.ResetStateAfterSuccessfulPoll();
            }
            else
            {
                Tracer.WarningMsg("Not able to reset state for devicePollingWorkId={0} device={1}", null, devicePollingWorkId, deviceId);
            }
        }

        /// <summary>
        /// Marking the state in progress keeps GetOverdueWorkAsync from returning it until a reset
        /// or retry clears the flag; a missing key only logs a warning.
        /// </summary>
        public void SetPollingInProgressState(long devicePollingWorkId, long deviceId)
        {
            DevicePollingState state = this.TryGetValue(devicePollingWorkId, deviceId);
            if (state != null)
            {
                state.PollingIsInProgress = true;
            }
            else
            {
                Tracer.WarningMsg("Not able to set in progress state for devicePollingWorkId={0} device={1}", null, devicePollingWorkId, deviceId);
            }
        }

        public void SetupRetryPollingWork(long devicePollingWorkId, long deviceId, DateTime nextPollingTime)
        {
            // Checked before the lookup, so a time that is not in the future throws directly, even
            // for an unknown key.
            if (nextPollingTime <= DateTime.Now)
            {
                throw new ArgumentOutOfRangeException("nextPollingTime", "Next polling time must be later than the current time");
            }

            DevicePollingState state = this.TryGetValue(devicePollingWorkId, deviceId);
            if (state != null)
            {
                Tracer.InfoMsg("Retry polling work device={0} devicePollingWorkId={1} nextPollingTime={2}", null,
                               deviceId, devicePollingWorkId, nextPollingTime.ToString(CultureInfo.InvariantCulture));
                state.IncrementRetryCount();
                state.SetNextPollingTime(nextPollingTime);
                // Clearing the flag lets GetOverdueWorkAsync pick the state again once the new
                // time has passed.
                state.PollingIsInProgress = false;
            }
            else
            {
                Tracer.WarningMsg("Not able to reset state for devicePollingWorkId={0} device={1}", null, devicePollingWorkId, deviceId);
            }
        }

        /// <summary>
        /// Synchronous lookup shared by the state-changing methods; it returns null for an unknown
        /// pair.
        /// </summary>
        private DevicePollingState TryGetValue(long devicePollingWorkId, long deviceId)
        {
            DevicePollingStateState state;
            this.stateCache.TryGetValue(Tuple.Create(devicePollingWorkId, deviceId), out state);
            return state == null ? null : state.DevicePollingState;
        }
    }
}
