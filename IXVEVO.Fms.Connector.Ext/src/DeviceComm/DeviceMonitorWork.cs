/*
 * Holds the settings for one piece of device monitoring work: correlation key/value pairs, a
 * polling interval and timeout in milliseconds, a UTC creation time and a work type. The default
 * constructor fills in defaults and an empty correlation map. The other constructor copies the
 * caller's dictionary entry by entry, so later changes to that dictionary do not reach this
 * object.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    public class DeviceMonitorWork
    {
        private IDictionary<string, string> correlationData;

        public DeviceMonitorWork()
        {
            // setup defaults
            Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
            // Both values are double milliseconds: one minute gives 60000 and one hour gives
            // 3600000.
            Timeout = TimeSpan.FromHours(1).TotalMilliseconds;
            CreateDate = DateTime.UtcNow;
            MonitorType = WorkType.Internal;
            // Starting with an empty map means the first assignment through CorrelationData
            // replaces it rather than merging into it.
            if (correlationData == null)
            {
                correlationData = new Dictionary<string, string>();
            }
        }

        public DeviceMonitorWork(IDictionary<string, string> correlationData, double interval, double timeout, WorkType monitorType)
        {
            Guard.ArgumentNotNull(correlationData, "correlationData");
            // copy the value since value in cache is also referred to by (cached) request
            this.correlationData = new Dictionary<string, string>();
            // The copy uses the default key comparer, so a custom comparer on the source
            // dictionary is not carried over.
            foreach (var pair in correlationData)
            {
                this.correlationData.Add(pair.Key, pair.Value);
            }
            Interval = interval;
            Timeout = timeout;
            CreateDate = DateTime.UtcNow;
            MonitorType = monitorType;
        }

        public IDictionary<string, string> CorrelationData
        {
            get
            {
                return correlationData;
            }

            set
            {
                Guard.ArgumentNotNull(value, "value");
                // With one or more existing entries, the setter merges: each incoming pair is
                // added, and Add throws on a key already present. For example, {a:1} set with
                // {b:2} becomes {a:1,b:2}, while setting {a:3} throws. With no entries, the given
                // dictionary itself is stored without copying, so the caller's later edits show
                // through.
                if (correlationData.Count >= 1)
                {
                    foreach (var pair in value)
                    {
                        correlationData.Add(pair.Key, pair.Value);
                    }
                }
                else
                {
                    correlationData = value;
                }
            }
        }

        public double Interval { get; set; }

        public double Timeout { get; set; }

        public DateTime? CreateDate { get; set; }

        public WorkType MonitorType { get; set; }
    }
}
