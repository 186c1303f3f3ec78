using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Contains the configuration parameters used to define the behavior of the device poller.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DevicePollerConfig : IDevicePollerConfig
    {
        /// <summary>
        /// Gets the interval the device poller should wait to retrieve the next page of polling work.
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                // The pause between polling passes.
                return TimeSpan.FromSeconds(15);
            }
        }

        /// <summary>
        /// Gets the time before the device poller performs its first iteration of work.
        /// </summary>
        public TimeSpan InitialDelay
        {
            get
            {
                // Waited before the first pass, and again on each pass while the connector is
                // unregistered.
                return TimeSpan.FromMinutes(1);
            }
        }

        /// <summary>
        /// Gets the maximum overdue work.
        /// </summary>
        public int MaximumOverdueWorkCount
        {
            get
            {
                // This sets both the number of items fetched each pass and the semaphore size, so
                // it limits how many processor calls run at once.
                return 100;
            }
        }

        /// <summary>
        /// Gets the amount of time that a device manager task should wait if it does not have work available.
        /// </summary>
        public TimeSpan DeviceManagerTaskWaitTime
        {
            get
            {
                return TimeSpan.FromHours(1);
            }
        }

        /// <summary>
        /// Gets the base requeue time. After a lookup is completed, it will be requeued after this.
        /// </summary>
        public TimeSpan BaseRequeueTime
        {
            get
            {
                // With a multiplier of 1.5, requeue times grow as 4, 6 and 9 minutes and so on, up
                // to the 4-hour cap.
                return new TimeSpan(hours: 0, minutes: 4, seconds: 0);
            }
        }

        /// <summary>
        /// Gets the maximum requeue time (exponential backoff occurs).
        /// </summary>
        public TimeSpan MaximumRequeueTime
        {
            get
            {
                return new TimeSpan(hours: 4, minutes: 0, seconds: 0);
            }
        }

        /// <summary>
        /// Gets the requeue time multiplier.
        /// </summary>
        public double RequeueTimeMultiplier
        {
            get
            {
                // Applied to each successive requeue time; 4 minutes × 1.5 = 6 minutes.
                return 1.5;
            }
        }
    }
}
