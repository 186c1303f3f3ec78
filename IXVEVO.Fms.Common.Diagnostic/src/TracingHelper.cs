using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// Writes a message and its data through a tracer as one line: the message, then each
    /// entry as key=value.
    /// </summary>
    public class TracingHelper : ITracingHelper
    {
        private readonly ITracer tracer;

        public TracingHelper(ITracer tracer)
        {
            this.tracer = tracer ?? throw new ArgumentNullException(nameof(tracer));
        }

        public void LogInfo(string message, IDictionary<string, object> data)
        {
            this.tracer.InfoMsg(Format(message, data));
        }

        public void LogError(string message, Exception exception, IDictionary<string, object> data)
        {
            this.tracer.ErrorMsg(Format(message, data), exception);
        }

        /// <summary>
        /// Returns a new dictionary with the common entries and then the data entries; a data
        /// entry never overwrites a common one. Either dictionary may be null.
        /// </summary>
        public static IDictionary<string, object> Merge(IDictionary<string, object> common, IDictionary<string, object> data)
        {
            var merged = common == null ? new Dictionary<string, object>() : new Dictionary<string, object>(common);
            if (data != null)
            {
                foreach (var entry in data.Where(e => !merged.ContainsKey(e.Key)))
                {
                    merged.Add(entry.Key, entry.Value);
                }
            }

            return merged;
        }

        private static string Format(string message, IDictionary<string, object> data)
        {
            var parts = new List<string>();
            if (!string.IsNullOrEmpty(message))
            {
                parts.Add(message);
            }

            if (data != null)
            {
                parts.AddRange(data.Select(e => string.Format(CultureInfo.InvariantCulture, "{0}={1}", e.Key, e.Value)));
            }

            return string.Join(", ", parts);
        }
    }
}
