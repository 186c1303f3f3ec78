/*
 * Turns stored polling state into ready-to-run overdue work items and keeps each item's retry
 * schedule up to date. RetrieveOverdueWorkAsync joins overdue state rows from the state repository
 * with their polling work definitions from the work repository. After a poll, callers either reset
 * the state on success or schedule a retry; the retry delay grows exponentially with the retry
 * count and is capped by the poller config. The same delay decides whether a retry would still fit
 * inside the current polling interval. Time comes from one lazily created time provider that can
 * be replaced only before its first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Poller;
using IXVEVO.Fms.Common.Code;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class DevicePollingWorkManager : IDevicePollingWorkManager
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(DevicePollingWorkManager));
        /// <summary>
        /// Lock object for the lazy creation of timeProvider in the TimeProvider getter.
        /// </summary>
        private readonly object critical = new object();
        private readonly IDevicePollerConfig pollerConfig;
        private readonly IDevicePollingWorkRepository pollingWorkRepository;
        private readonly IDevicePollingStateRepository pollingStateRepository;
        /// <summary>
        /// Not readonly because the TimeProvider setter may assign it once, and only while it is
        /// still null.
        /// </summary>
        private ITimeProvider timeProvider;

        public DevicePollingWorkManager(IDevicePollingWorkRepository pollingWorkRepository,
            IDevicePollerConfig pollerConfig, IDevicePollingStateRepository pollingStateRepository)
        {
            Guard.ArgumentNotNull(pollingWorkRepository, nameof(pollingWorkRepository));
            Guard.ArgumentNotNull(pollerConfig, nameof(pollerConfig));
            Guard.ArgumentNotNull(pollingStateRepository, nameof(pollingStateRepository));

            this.pollingWorkRepository = pollingWorkRepository;
            this.pollerConfig = pollerConfig;
            this.pollingStateRepository = pollingStateRepository;
        }

        public async Task<IEnumerable<OverdueDevicePollingWork>> RetrieveOverdueWorkAsync(int overdueWorkCount)
        {
            var overdueWork = new List<OverdueDevicePollingWork>();

            // The repository picks which states are overdue; overdueWorkCount is passed straight
            // through as its limit.
            var overdueWorkStates = await pollingStateRepository.GetOverdueWorkAsync(overdueWorkCount);
            // A null state list gives an empty result rather than null, so callers can always
            // enumerate it.
            if (overdueWorkStates == null)
                return overdueWork;

            Tracer.VerboseMsg("RetrieveOverdueWorkAsync returned {0} items", overdueWorkStates.Count);
            foreach (var pollingState in overdueWorkStates)
            {
                Tracer.DebugMsg("Calling GetByIdAsync for device={0} DevicePollingWorkId={1} retryCount={2}",
                    pollingState.DeviceId,
                    pollingState.DevicePollingWorkId,
                    pollingState.RetryCount);

                // Each work definition is awaited in turn, so this costs one repository round trip
                // per overdue state.
                var pollingWork = await pollingWorkRepository.GetByIdAsync(pollingState.DevicePollingWorkId);
                // States whose work definition is missing are skipped, so the result can hold
                // fewer items than there were states.
                if (pollingWork == null)
                {
                    Tracer.WarningMsg("Not able to find device polling work for devicePollingWorkId={0}",
                        pollingState.DevicePollingWorkId);
                    continue;
                }

                overdueWork.Add(CreateOverdueWorkItem(pollingState, pollingWork));
            }

            return overdueWork;
        }

        public async Task SetupRetryPollingWorkAsync(long devicePollingWorkId, long deviceId)
        {
            var pollingState = await pollingStateRepository.GetByIdsAsync(devicePollingWorkId, deviceId);
            // With no state row nothing is scheduled, and the call still completes normally.
            if (pollingState == null)
            {
                Tracer.WarningMsg("Not able to find polling work for device={0} devicePollingWorkId={1}",
                    deviceId, devicePollingWorkId);
                return;
            }
            var currentRetryCount = pollingState.RetryCount;
            var delay = CalculateRetryDelay(currentRetryCount);
            Tracer.DebugMsg("Delay is {0} for device={1} devicePollingWorkId={2}", delay.ToString(), deviceId,
                devicePollingWorkId);
            // The next poll time is now plus the backoff for the current retry count, for example
            // now + 80s when the count is 3, the base is 10s and the multiplier is 2.
            pollingStateRepository.SetupRetryPollingWork(devicePollingWorkId, deviceId, TimeProvider.Now.AddSeconds(delay.TotalSeconds));
        }

        public Task ResetStateOnSuccessfulPollAsync(long devicePollingWorkId, long deviceId)
        {
            Guard.ArgumentNotNull(deviceId, nameof(deviceId));

            // The repository does the reset itself; this method then returns an already completed
            // task.
            pollingStateRepository.ResetStateAfterSuccessfulPoll(devicePollingWorkId, deviceId);
            return CompletedTask.Create();
        }

        public void SetPollingInProgressState(long devicePollingWorkId, long deviceId)
        {
            pollingStateRepository.SetPollingInProgressState(devicePollingWorkId, deviceId);
        }

        public async Task<int> PollingRetryCountAsync(long devicePollingWorkId, long deviceId)
        {
            var pollingState = await pollingStateRepository.GetByIdsAsync(devicePollingWorkId, deviceId);
            if (pollingState != null)
            {
                return pollingState.RetryCount;
            }
            // -1 tells the caller that no state exists, which keeps it apart from a real count of
            // 0.
            return -1;
        }

        public async Task<bool> PollingRetryThresholdReachedAsync(long devicePollingWorkId, long deviceId)
        {
            var pollingState = await pollingStateRepository.GetByIdsAsync(devicePollingWorkId, deviceId);
            if (pollingState != null)
            {
                var startTime = pollingState.PollingIntervalStartTime;
                var intervalInSeconds = pollingState.IntervalInSeconds;
                var currentRetryCount = pollingState.RetryCount;
                var delay = CalculateRetryDelay(currentRetryCount);
                // Retrying is allowed only while the next delay still ends before the interval
                // does: with interval 600s and delay 80s the cutoff is start + 520s.
                var endInterval = startTime.AddSeconds(intervalInSeconds) - delay;
                // Before the cutoff, returns false: the threshold is not yet reached.
                if (TimeProvider.Now < endInterval)
                {
                    return false;
                }
                Tracer.DebugMsg("startTime={0}, interval={1}, delay={2} device={3} devicePollingWorkId={4}",
                    startTime.ToString(CultureInfo.InvariantCulture), intervalInSeconds, delay, deviceId,
                    devicePollingWorkId);
                return true;
            }
            // With no state there is nothing to retry, so this reports the threshold as reached.
            return true;
        }

        /// <summary>
        /// Computes base * multiplier^retryCount seconds and clamps it to [BaseRequeueTime,
        /// MaximumRequeueTime]; with base 10s, multiplier 2 and max 300s, count 3 gives 80s and
        /// count 5 gives 320s, which is capped to 300s.
        /// </summary>
        private TimeSpan CalculateRetryDelay(int retryCount)
        {
            TimeSpan nextRequeueTime;
            var baseRequeueTime = pollerConfig.BaseRequeueTime;
            var maximumRequeueTime = pollerConfig.MaximumRequeueTime;
            var requeueTimeMultiplier = pollerConfig.RequeueTimeMultiplier;

            // Starts at the maximum so that any value at or above it keeps the cap.
            nextRequeueTime = maximumRequeueTime;
            var potentialNextRequeueTime = baseRequeueTime.TotalSeconds *
                                           Math.Pow(requeueTimeMultiplier, retryCount);

            // A multiplier below 1 can push the product under the base (10s * 0.5 = 5s), so the
            // base acts as the floor.
            if (potentialNextRequeueTime < baseRequeueTime.TotalSeconds)
            {
                nextRequeueTime = baseRequeueTime;
            }
            else if (potentialNextRequeueTime < maximumRequeueTime.TotalSeconds)
            {
                nextRequeueTime = TimeSpan.FromSeconds(potentialNextRequeueTime);
            }
            return nextRequeueTime;
        }

        internal ITimeProvider TimeProvider
        {
            get
            {
                lock (critical)
                {
                    var provider = timeProvider;

                    // The default provider is created on the first read and cached, which makes
                    // any later set throw.
                    return provider ?? (timeProvider = new TimeProvider());
                }
            }
            set
            {
                Guard.ArgumentNotNull(value, nameof(value));
                // A provider can be injected only once and only before anything reads
                // TimeProvider.
                if (timeProvider != null)
                {
                    throw new InvalidOperationException();
                }
                timeProvider = value;
            }
        }

        private static OverdueDevicePollingWork CreateOverdueWorkItem(DevicePollingState pollingState,
            DevicePollingWork pollingWork)
        {
            // CorrelationData is copied into a new dictionary, so changes to the item's dictionary
            // leave the work's own dictionary alone. CompositeSnmpItems takes the first
            // MVSnmpItems whose request matches this device; it is null when there are no requests
            // or none match.
            var pollRequest = new OverdueDevicePollingWork
            {
                IntervalInSeconds = pollingWork.IntervalInSeconds,
                DevicePollingWorkId = pollingState.DevicePollingWorkId,
                DeviceId = pollingState.DeviceId,
                ConfigItems = pollingWork.ConfigItems,
                CorrelationData = new Dictionary<string, string>(pollingWork.CorrelationData),
                CompositeSnmpItems = pollingWork.MVDeviceRequests?.Where(x => x.DeviceId == pollingState.DeviceId).Select(x => x.MVSnmpItems).FirstOrDefault()
            };

            return pollRequest;
        }
    }
}
