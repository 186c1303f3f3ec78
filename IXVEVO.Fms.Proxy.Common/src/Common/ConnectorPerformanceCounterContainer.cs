namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using IXVEVO.Fms.Common.Diagnostic;

    /// <summary>
    /// The Proxy's performance counters in the category that ConnectorPerformanceCounterInstaller creates. Where the
    /// category is not installed (always under Mono), this is logged once and the counts are dropped.
    /// </summary>
    public class ConnectorPerformanceCounterContainer : IConnectorPerformanceCounterContainer
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorPerformanceCounterContainer));
        /// <summary>
        /// Keyed by counter name. When the category is missing or reading it failed, this stays
        /// empty and every update does nothing.
        /// </summary>
        private readonly Dictionary<string, PerformanceCounter> counters = new Dictionary<string, PerformanceCounter>();

        public ConnectorPerformanceCounterContainer()
        {
            try
            {
                // Checked first so a missing category gives a warning rather than an exception.
                if (!PerformanceCounterCategory.Exists(ConnectorPerformanceCounterName.CategoryName))
                {
                    tracer.WarningMsg("Performance counter category is not installed: " + ConnectorPerformanceCounterName.CategoryName);
                    return;
                }

                foreach (var counter in new PerformanceCounterCategory(ConnectorPerformanceCounterName.CategoryName).GetCounters())
                {
                    // GetCounters returns read-only counters. Increment, Decrement and RawValue
                    // need them writable.
                    counter.ReadOnly = false;
                    this.counters[counter.CounterName] = counter;
                }
            }
            catch (Exception ex)
            {
                // A failure part-way through keeps the counters added before it, and those go on
                // counting.
                tracer.WarningMsg("Performance counters are not available", ex);
            }
        }

        public void StartServerHttpRequestCount()
        {
            this.Increment("Number of executing HTTP requests");
        }

        public void MarkServerHttpRequestFinished(long elapsedTicks)
        {
            this.Finish("Number of executing HTTP requests", "Number of HTTP requests completed", "Average time per HTTP request", "HTTP requests per second", elapsedTicks);
        }

        public void StartDeviceHttpRequestCount()
        {
            this.Increment("Number of executing HTTP device requests");
        }

        public void MarkDeviceHttpRequestFinished(long elapsedTicks)
        {
            this.Finish("Number of executing HTTP device requests", "Number of HTTP device requests completed", "Average time per HTTP device request", "HTTP device requests per second", elapsedTicks);
        }

        public void StartXmppRequestCount()
        {
            this.Increment("Number of executing XMPP requests");
        }

        public void MarkXmppRequestFinished(long elapsedTicks)
        {
            this.Finish("Number of executing XMPP requests", "Number of XMPP requests completed", "Average time per XMPP request", "XMPP requests per second", elapsedTicks);
        }

        public void MarkDeviceSnmpRequestFinished(long elapsedTicks)
        {
            // SNMP has neither an executing count nor a per-second counter, so null skips both.
            this.Finish(null, "Number of SNMP requests completed", "Average time per SNMP request", null, elapsedTicks);
        }

        public void IncrementNumberOfPingsSentCount()
        {
            this.Increment("Number of pings sent");
        }

        public void IncrementNumberOfLogOnFailuresCount()
        {
            this.Increment("Number of log on failures");
        }

        public void IncrementNumberOfXmppConnectionDropsCount()
        {
            this.Increment("Number of XMPP connection drops");
        }

        /// <summary>
        /// Zeroes the executing counts too, not only the totals.
        /// </summary>
        public void ResetCounters()
        {
            foreach (var counter in this.counters.Values)
            {
                counter.RawValue = 0;
            }
        }

        /// <summary>
        /// Clears the map, so any later update finds no counter and does nothing.
        /// </summary>
        public void Dispose()
        {
            foreach (var counter in this.counters.Values)
            {
                counter.Dispose();
            }

            this.counters.Clear();
        }

        private void Increment(string name)
        {
            PerformanceCounter counter;
            if (this.counters.TryGetValue(name, out counter))
            {
                counter.Increment();
            }
        }

        /// <summary>
        /// Steps: decrement the executing count, count one completion, add the elapsed ticks to the
        /// average and one to its base, then tick the per-second rate. The average shown is sum
        /// over base: 300 and 500 ticks over 2 requests show 400.
        /// </summary>
        private void Finish(string executing, string completed, string averageTime, string perSecond, long elapsedTicks)
        {
            PerformanceCounter counter;
            if (executing != null && this.counters.TryGetValue(executing, out counter))
            {
                counter.Decrement();
            }

            this.Increment(completed);
            // averageTime must not be null: Dictionary throws on a null key. executing and
            // perSecond are null-checked and may be null.
            if (this.counters.TryGetValue(averageTime, out counter))
            {
                counter.IncrementBy(elapsedTicks);
                // The base counter is named averageTime + " base", for example "Average time per
                // HTTP request base". It is bumped only when the average exists, so the two stay
                // in step.
                this.Increment(averageTime + " base");
            }

            if (perSecond != null)
            {
                this.Increment(perSecond);
            }
        }
    }
}
