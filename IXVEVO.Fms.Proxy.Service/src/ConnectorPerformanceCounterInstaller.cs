/*
 * Describes a single-instance performance counter category and the counters to create in it when
 * the installer runs. The constructor fixes the category. AddCounter appends one
 * CounterCreationData to the inherited Counters collection and returns the same installer, so
 * calls can be chained. AddDefaultCounters uses that chaining to register the XMPP, SNMP, ping,
 * log-on and HTTP counters.
 */
namespace IXVEVO.Fms.Proxy
{
    using System.Diagnostics;

    public class ConnectorPerformanceCounterInstaller : PerformanceCounterInstaller
    {
        public ConnectorPerformanceCounterInstaller()
        {
            this.CategoryName = "IXVEVO Jetadmin Cloud Connector Performance Counters";

            this.CategoryHelp = "IXVEVO Jetadmin Cloud Connector Performance Counters";

            // SingleInstance gives each counter one machine-wide value, so code that updates these
            // counters uses no instance name.
            this.CategoryType = PerformanceCounterCategoryType.SingleInstance;
        }

        public void AddDefaultCounters()
        {
            // Each AverageTimer32 counter must be added directly before its AverageBase counter,
            // because Windows pairs an average with the base that immediately follows it. Putting
            // another counter between a pair, or reordering a pair, breaks the average. The
            // average is elapsed time divided by the base count: for example, 3 requests taking
            // 600 ms in total read as 200 ms.
            this.AddCounter("Average time per XMPP request", "Average time per XMPP request", PerformanceCounterType.AverageTimer32)
                .AddCounter("Average time per XMPP request base", "Average time base", PerformanceCounterType.AverageBase)

                .AddCounter("Number of XMPP requests completed", "Total number of XMPP requests completed", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Number of executing XMPP requests", "Number of executing XMPP requests", PerformanceCounterType.NumberOfItems32)
                .AddCounter("XMPP requests per second", "XMPP requests per second", PerformanceCounterType.RateOfCountsPerSecond32)

                .AddCounter("Number of SNMP requests completed", "Number of SNMP requests completed", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Average time per SNMP request", "Average time per SNMP request", PerformanceCounterType.AverageTimer32)
                .AddCounter("Average time per SNMP request base", "Average time per SNMP request", PerformanceCounterType.AverageBase)

                .AddCounter("Number of pings sent", "Number of pings sent", PerformanceCounterType.NumberOfItems32)

                .AddCounter("Number of log on failures", "Number of login failures", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Number of XMPP connection drops", "Number of XMPP connection drops", PerformanceCounterType.NumberOfItems32)

                .AddCounter("Number of executing HTTP device requests", "Number of executing HTTP device requests", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Number of HTTP device requests completed", "Number of HTTP device requests completed", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Average time per HTTP device request", "Average time per HTTP device request", PerformanceCounterType.AverageTimer32)
                .AddCounter("Average time per HTTP device request base", "Average time per HTTP device request", PerformanceCounterType.AverageBase)
                .AddCounter("HTTP device requests per second", "HTTP device requests per second", PerformanceCounterType.RateOfCountsPerSecond32)

                .AddCounter("Number of executing HTTP requests", "Number of executing HTTP requests", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Number of HTTP requests completed", "Number of HTTP requests completed", PerformanceCounterType.NumberOfItems32)
                .AddCounter("Average time per HTTP request", "Average time per HTTP request", PerformanceCounterType.AverageTimer32)
                .AddCounter("Average time per HTTP request base", "Average time per HTTP request", PerformanceCounterType.AverageBase)
                .AddCounter("HTTP requests per second", "HTTP requests per second", PerformanceCounterType.RateOfCountsPerSecond32);
        }

        /// <summary>
        /// Nothing here checks for duplicate names. The counters are only created in Windows when
        /// the installer runs.
        /// </summary>
        public ConnectorPerformanceCounterInstaller AddCounter(string name, string description, PerformanceCounterType counterType)
        {
            var cd = new CounterCreationData
            {
                CounterName = name,
                CounterHelp = description,
                CounterType = counterType
            };

            this.Counters.Add(cd);

            // Returning this lets AddDefaultCounters chain its calls.
            return this;
        }
    }
}
