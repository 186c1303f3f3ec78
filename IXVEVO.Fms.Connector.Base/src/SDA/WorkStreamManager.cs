using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Base.SDA.Models;

namespace IXVEVO.Fms.Connector.Base.SDA
{
    /// <summary>
    ///     Manages active work streams.
    /// </summary>
    public sealed class WorkStreamManager : IWorkStreamManager
    {
        /// <summary>
        ///     Object for mutex.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        ///     instrumentation tracer object
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(WorkStreamManager));

        /// <summary>
        ///     Artificial lengthening of retry attempt to keep the CPU/network down.
        /// </summary>
        private const int StreamDelayMax = 2000;

        /// <summary>
        ///     Maximum number of concurrent streams for this component.
        /// </summary>
        private const int WorkStreamMax = 25;

        /// <summary>
        ///     Indicating if we have work available to process.
        /// </summary>
        private readonly HashSet<string> workAvailable = new HashSet<string>();

        /// <summary>
        ///     Active streams which are in use.
        /// </summary>
        private readonly Dictionary<string, WorkStream> activeStreams;

        /// <summary>
        ///     Active stream count
        /// </summary>
        private int streamCount;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WorkStreamManager" /> class.
        /// </summary>
        public WorkStreamManager()
        {
            this.activeStreams = new Dictionary<string, WorkStream>();
            this.TaskDictionary = new ConcurrentDictionary<string, TaskCompletionSource<WorkResponse>>();
        }

        /// <summary>
        ///     Gets Stream Delay
        /// </summary>
        public int StreamDelay
        {
            get
            {
                lock (SyncRoot)
                {
                    // StreamDelayMax is a constant, so this always returns the same value.
                    return StreamDelayMax;
                }
            }
        }

        /// <summary>
        ///     Gets AvailableWork object which holds any available work that we're made aware of
        /// </summary>
        public HashSet<string> WorkAvailable
        {
            get
            {
                lock (SyncRoot)
                {
                    // Returns the shared set itself. Reads and writes of its contents by callers
                    // are not covered by SyncRoot.
                    return this.workAvailable;
                }
            }
        }

        /// <summary>
        ///     Gets the current number of stream instances
        /// </summary>
        public int WorkStreamCount
        {
            get
            {
                lock (SyncRoot)
                {
                    return this.streamCount;
                }
            }
        }

        /// <summary>
        ///     Gets the maximum number of streams possible
        /// </summary>
        public int WorkStreamMaxCount => WorkStreamMax;

        /// <summary>
        /// Concurrent, so it is used without SyncRoot. Nothing here removes entries, so each id can
        /// be created only once per manager.
        /// </summary>
        private ConcurrentDictionary<string, TaskCompletionSource<WorkResponse>> TaskDictionary { get; }

        /// <summary>
        /// Generates a pseudorandom sdaDeviceId of length 16.
        /// </summary>
        /// <returns>sdaDeviceId.</returns>
        public static string GenerateSdaDeviceId()
        {
            string result = string.Empty;
            // Keep looping until you generate a string of length 16.
            while (result.Length != 16)
            {
                // The product wraps on overflow in the default unchecked context. "{0:x}" prints a
                // negative long as 16 hex digits in two's complement, while positive values below
                // 2^60 print fewer digits and are regenerated.
                long currentNanoTime = DateTime.Now.Ticks;
                // This generates a guid of default length 16 
                // and pseudo randomly converts it into a very big number
                // then finally subtracts it from the currentNanoTime to generate
                // a unique deviceId
                result = string.Format("{0:x}", Guid.NewGuid().ToByteArray().Aggregate(1L, (current, b) => current * (b + 1)) - currentNanoTime);
            }

            return result;
        }

        /// <summary>
        ///     Creates a <see cref="TaskCompletionSource{WorkResponse}" /> based on the work item Id that we're provided.
        /// </summary>
        /// <remarks>
        ///     If a TCS already exists, this method will return null.
        /// </remarks>
        /// <param name="workItemId">
        ///     ID which represents the work item.
        /// </param>
        /// <returns>
        ///     Instance of a <see cref="Task{WorkResponse}" />
        /// </returns>
        public TaskCompletionSource<WorkResponse> CreateTaskWork(string workItemId)
        {
            // Null or whitespace ids, and ids already present, return null. An existing TCS is
            // never replaced.
            if (string.IsNullOrWhiteSpace(workItemId))
            {
                return null;
            }

            var tasksWork = new TaskCompletionSource<WorkResponse>();
            return this.TaskDictionary.TryAdd(workItemId, tasksWork) ? tasksWork : null;
        }

        /// <summary>
        ///     Create a work stream with the given settings.
        /// </summary>
        /// <param name="sdaId">
        ///     SDAId to hold in state object.
        /// </param>
        /// <param name="connectionId">
        ///     WebSocketConnection Id
        /// </param>
        /// <returns>
        ///     Instance of the workstream created, or null if operation failed.
        /// </returns>
        public WorkStream CreateWorkStream(string sdaId, string connectionId)
        {
            Tracer.DebugMsg($"Creating workstream, sdaid={sdaId}, connectionid={connectionId}");

            WorkStream workStream = new WorkStream(sdaId, connectionId);
            lock (SyncRoot)
            {
                // Add throws on a duplicate or null sdaId before streamCount changes, so the count
                // stays equal to the dictionary size.
                this.activeStreams.Add(sdaId, workStream);
                this.streamCount++;
            }

            return workStream;
        }

        /// <summary>
        ///     Retrieve the oldest available stream.
        /// </summary>
        /// <param name="forceOldest">
        ///     force regardless of inactive state
        /// </param>
        /// <returns>
        ///     First entry from the active stream based on lastOperationTime
        /// </returns>
        public WorkStream GetOldestInactiveStream(bool forceOldest)
        {
            lock (SyncRoot)
            {
                // forceOldest ignores the ActiveStream flag. Otherwise only inactive streams
                // qualify. Null is returned when none match.
                return forceOldest
                    ? this.activeStreams.Values.OrderBy(stream => stream.LastOperationTime).FirstOrDefault()
                    : this.activeStreams.Values.OrderBy(stream => stream.LastOperationTime)
                    .FirstOrDefault(sorted => !sorted.ActiveStream);
            }
        }

        /// <summary>
        ///     Retrieve the matching TaskWork
        /// </summary>
        /// <param name="workItemId">
        ///     Dictionary key
        /// </param>
        /// <returns>
        ///     Associated task.
        /// </returns>
        public TaskCompletionSource<WorkResponse> GetTaskWork(string workItemId)
        {
            if (string.IsNullOrWhiteSpace(workItemId))
            {
                return null;
            }

            if (!this.TaskDictionary.TryGetValue(workItemId, out var taskWork))
            {
                return null;
            }

            return taskWork;
        }

        /// <summary>
        ///     Retrieve the matching stream based on the given key.
        /// </summary>
        /// <param name="sdaId">
        ///     Key to find.
        /// </param>
        /// <returns>
        ///     Instance of the WorkStream or null if sdaId doesn't exist.
        /// </returns>
        public WorkStream GetWorkStream(string sdaId)
        {
            lock (SyncRoot)
            {
                // A null sdaId throws from the dictionary. An unknown id returns null.
                this.activeStreams.TryGetValue(sdaId, out var workStream);
                return workStream;
            }
        }

        /// <summary>
        ///     Remove a workstream from the active list.
        /// </summary>
        /// <param name="sdaId">
        ///     Indicating which active streams to remove (connectionId)
        /// </param>
        public void RemoveWorkStream(string sdaId)
        {
            Tracer.DebugMsg($"Attempting to remove workstream, sdaid={sdaId}");

            lock (SyncRoot)
            {
                // The count is decremented only on an actual removal, so unknown ids leave it
                // unchanged.
                if (this.activeStreams.Remove(sdaId))
                {
                    Tracer.DebugMsg($"Workstream removed, sdaid={sdaId}");
                    this.streamCount--;
                }
            }
        }

        /// <summary>
        ///     Update the state of the given stream.
        /// </summary>
        /// <param name="sdaId">
        ///     ID of the stream.
        /// </param>
        /// <param name="active">
        ///     Current state.
        /// </param>
        public void UpdateStreamState(string sdaId, bool active)
        {
            lock (SyncRoot)
            {
                // Unknown ids are ignored without logging.
                if (!this.activeStreams.ContainsKey(sdaId))
                {
                    return;
                }

                this.activeStreams[sdaId].ActiveStream = active;
                // Local time. This value orders streams in GetOldestInactiveStream.
                this.activeStreams[sdaId].LastOperationTime = DateTime.Now;
            }
        }
    }
}
