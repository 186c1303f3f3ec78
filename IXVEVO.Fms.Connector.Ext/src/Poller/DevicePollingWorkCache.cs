/*
 * Keeps device polling work in memory, keyed by DevicePollingWorkId, behind the asynchronous
 * repository interface. Every operation runs synchronously on the calling thread against a
 * ConcurrentDictionary and then returns a Task that is already finished, built with a
 * TaskCompletionSource, so a caller awaiting it continues without waiting. Exceptions raised
 * inside the try blocks are put on the returned task instead of being thrown. Argument guards run
 * before the try, so their exceptions are thrown straight to the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Implements memory-base Device Polling Work
    /// </summary>
    public class DevicePollingWorkCache : IDevicePollingWorkRepository
    {
        /// <summary>
        /// The device polling work
        /// </summary>
        private readonly ConcurrentDictionary<long, DevicePollingWork> devicePollingWork =
            new ConcurrentDictionary<long, DevicePollingWork>();

        /// <summary>
        /// The tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DevicePollingWorkCache", typeof(DevicePollingWorkCache));

        /// <summary>
        /// Saves the asynchronous.
        /// </summary>
        /// <param name="pollingWork">The polling work.</param>
        /// <returns></returns>
        public Task SaveAsync(DevicePollingWork pollingWork)
        {
            Guard.ArgumentNotNull(pollingWork, nameof(pollingWork));

            // A TaskCompletionSource lets the method return a completed or faulted task without
            // starting any background work.
            TaskCompletionSource<object> taskOutput = new TaskCompletionSource<object>();
            try
            {
                Tracer.DebugMsg("SaveAsync - saving the device polling work.");
                // AddOrUpdate makes saving idempotent per id: a second save with the same
                // DevicePollingWorkId replaces the stored instance, so the last write wins. The
                // update delegate ignores the current value.
                devicePollingWork.AddOrUpdate(pollingWork.DevicePollingWorkId, pollingWork, (existingKey, currentValue) => pollingWork);
            }
            catch (Exception e)
            {
                // Faulting the task instead of rethrowing means the caller sees the error only
                // when it awaits or inspects the returned task.
                taskOutput.SetException(e);
                return taskOutput.Task;
            }

            taskOutput.SetResult(null);
            return taskOutput.Task;
        }

        /// <summary>
        /// Gets all identifiers.
        /// </summary>
        /// <returns></returns>
        public Task<ICollection<long>> GetAllIdsAsync()
        {
            ICollection<long> ids;

            TaskCompletionSource<ICollection<long>> taskOutput = new TaskCompletionSource<ICollection<long>>();
            try
            {
                Tracer.DebugMsg("GetAllIdsAsync - Retrieving all polling work IDs");
                // An empty cache yields an empty collection, not a faulted task.
                ids = this.devicePollingWork.Keys;
            }
            catch (Exception e)
            {
                taskOutput.SetException(e);
                return taskOutput.Task;
            }

            taskOutput.SetResult(ids);
            return taskOutput.Task;
        }

        /// <summary>
        /// Gets the device polling schedule by identifier.
        /// </summary>
        /// <param name="devicePollingWorkId">The device polling schedule identifier.</param>
        /// <returns></returns>
        public Task<DevicePollingWork> GetByIdAsync(long devicePollingWorkId)
        {
            DevicePollingWork output;
            TaskCompletionSource<DevicePollingWork> taskOutput = new TaskCompletionSource<DevicePollingWork>();           
            try
            {
                // TryGetValue leaves output null when the id is unknown, so a missing entry
                // completes the task with a null result rather than faulting, and callers must
                // check for null.
                this.devicePollingWork.TryGetValue(devicePollingWorkId, out output);
            }
            catch (Exception e)
            {
                taskOutput.SetException(e);
                return taskOutput.Task;
            }

            taskOutput.SetResult(output);
            return taskOutput.Task;
        }

        /// <summary>
        /// Deletes the device polling schedule by identifier.
        /// </summary>
        /// <param name="devicePollingWorkId">The device polling work identifier.</param>
        /// <returns></returns>
        public Task DeleteByIdAsync(long devicePollingWorkId)
        {
            Guard.ArgumentNotNull(devicePollingWorkId, nameof(devicePollingWorkId));

            TaskCompletionSource<object> taskOutput = new TaskCompletionSource<object>();
            try
            {
                Tracer.DebugMsg("DeleteByIdAsync - deleting the device polling work for ID: " + devicePollingWorkId);
                DevicePollingWork output;
                // TryRemove on an id that is not stored just returns false, which is ignored, so
                // deleting an absent entry still completes successfully.
                this.devicePollingWork.TryRemove(devicePollingWorkId, out output);
            }
            catch (Exception e)
            {
                taskOutput.SetException(e);
                return taskOutput.Task;
            }

            taskOutput.SetResult(null);
            return taskOutput.Task;
        }

        /// <summary>
        /// Deletes all device polling scheules
        /// </summary>
        /// <returns></returns>
        public Task DeleteAllAsync()
        {
            TaskCompletionSource<object> taskOutput = new TaskCompletionSource<object>();

            try
            {
                Tracer.DebugMsg("DeleteAllAsync - deleting all device polling work");
                // Clear removes every entry, so ids returned earlier by GetAllIdsAsync then
                // resolve to null through GetByIdAsync.
                this.devicePollingWork.Clear();
            }
            catch (Exception e)
            {
                taskOutput.SetException(e);
                return taskOutput.Task;
            }

            taskOutput.SetResult(null);
            return taskOutput.Task;
        }
    }
}
