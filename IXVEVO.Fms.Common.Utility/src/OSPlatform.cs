using System;
using System.Globalization;
using System.IO;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Facts about the platform the process runs on.
    /// </summary>
    public static class OSPlatform
    {
        public static bool IsMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }

        public static bool IsUnix()
        {
            var platform = Environment.OSVersion.Platform;
            return platform == PlatformID.Unix || platform == PlatformID.MacOSX;
        }

        /// <summary>
        /// True inside a Docker container, which marks its root with /.dockerenv.
        /// </summary>
        public static bool IsDocker()
        {
            return IsUnix() && File.Exists("/.dockerenv");
        }

        /// <summary>
        /// Time since the machine started: /proc/uptime on Linux, else the system tick count.
        /// </summary>
        public static TimeSpan GetSystemUptime()
        {
            const string procUptime = "/proc/uptime";
            if (IsUnix() && File.Exists(procUptime))
            {
                double seconds;
                var first = File.ReadAllText(procUptime).Split(' ')[0];
                if (double.TryParse(first, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return TimeSpan.FromSeconds(seconds);
                }
            }

            return TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
        }
    }
}
