using System.Diagnostics;
using System.Globalization;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// Builds the key=value fields that trace lines carry.
    /// </summary>
    public static class TraceData
    {
        public static string Model(string model)
        {
            return Field("model", model);
        }

        public static string ConfigItem(string configItemName)
        {
            return Field("config_item", configItemName);
        }

        /// <summary>
        /// stopwatch must not be null; only whole milliseconds are shown.
        /// </summary>
        public static string Elapsed(Stopwatch stopwatch)
        {
            return Field("elapsed_ms", stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// The invariant culture keeps numbers the same on any locale, e.g. elapsed_ms=1234. A null
        /// value gives "key=".
        /// </summary>
        private static string Field(string key, object value)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}={1}", key, value);
        }
    }
}
