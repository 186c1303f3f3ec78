/*
 * Holds the scheduling state for one pairing of polling work and device: its interval, retry
 * count, next due time and whether a poll is running. A new state is due at once because
 * construction sets its next polling time to the current time. A successful poll clears the retry
 * count and pushes the next poll one interval past the moment of success.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Persist;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    public class DevicePollingState
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("DevicePollingState", typeof(DevicePollingState));
        private readonly ITimeProvider timeProvider;

        public DevicePollingState(long devicePollingWorkId, long deviceId, int intervalInSeconds)
        {
            // Times set by this class come from this provider's Now.
            timeProvider = new TimeProvider();

            this.DevicePollingWorkId = devicePollingWorkId;
            this.DeviceId = deviceId;
            this.IntervalInSeconds = intervalInSeconds;

            this.RetryCount = 0;

            this.LastSuccessfulPollingTime = null;
            this.PollingIsInProgress = false;
            // Starting at the current time makes a freshly created state immediately eligible for
            // selection as overdue work.
            this.NextPollingTime = timeProvider.Now;

            this.PollingIntervalStartTime = timeProvider.Now;
        }

        public long DevicePollingWorkId { get; private set; }

        public long DeviceId { get; private set; }

        public int IntervalInSeconds { get; set; }

        public int RetryCount { get; set; }

        public DateTime? NextPollingTime { get; set; }

        public DateTime? LastSuccessfulPollingTime { get; set; }

        public DateTime PollingIntervalStartTime { get; set; }

        public bool PollingIsInProgress { get; set; }

        public void ResetStateAfterSuccessfulPoll()
        {
            this.RetryCount = 0;

            this.LastSuccessfulPollingTime = this.timeProvider.Now;
            // Example: with IntervalInSeconds 300, a success at time T sets both NextPollingTime
            // and PollingIntervalStartTime to T plus 300 seconds.
            this.NextPollingTime = this.LastSuccessfulPollingTime.Value.AddSeconds(this.IntervalInSeconds);
            this.PollingIntervalStartTime = this.NextPollingTime.Value;
            // Clearing the flag lets the state be picked again as overdue work once
            // NextPollingTime has passed.
            this.PollingIsInProgress = false;

            Tracer.InfoMsg("LastSuccessful={0} NextPolling={1} IntervalStart={2}", null, this.LastSuccessfulPollingTime.ToString(),
                           this.NextPollingTime.ToString(), this.PollingIntervalStartTime.ToString(CultureInfo.InvariantCulture));
        }

        internal void IncrementRetryCount()
        {
            this.RetryCount++;
        }

        internal void SetNextPollingTime(DateTime dateTime)
        {
            this.NextPollingTime = dateTime;
        }
    }
}
