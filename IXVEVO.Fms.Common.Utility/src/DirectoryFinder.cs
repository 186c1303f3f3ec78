using System;
using System.IO;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Finds (and creates) the connector's data folders under the application data folder:
    /// IXVEVO/JAMC/{config,tracing,audit,cache,firmware,plugins,composed}. An appended name is
    /// combined with the folder and returned without being created.
    /// </summary>
    public static class DirectoryFinder
    {
        private const string DataDirectoryName = "IXVEVO";
        private const string ApplicationName = "JAMC";

        public static string GetDynamicConfigDirectory()
        {
            return GetDynamicConfigDirectory(null);
        }

        public static string GetDynamicConfigDirectory(string append)
        {
            return GetDirectory("config", append);
        }

        public static string GetDynamicTracingDirectory()
        {
            return GetDynamicTracingDirectory(null);
        }

        public static string GetDynamicTracingDirectory(string append)
        {
            return GetDirectory("tracing", append);
        }

        public static string GetDynamicFirmwareCacheDirectory()
        {
            return GetDirectory("firmware", null);
        }

        public static string GetDynamicAuditDirectory(string append)
        {
            return GetDirectory("audit", append);
        }

        public static string GetDynamicCacheDirectory()
        {
            return GetDynamicCacheDirectory(null);
        }

        public static string GetDynamicCacheDirectory(string append)
        {
            return GetDirectory("cache", append);
        }

        public static string GetDynamicComposedDirectory()
        {
            return GetDirectory("composed", null);
        }

        public static string GetDynamicPluginsDirectory()
        {
            return GetDynamicPluginsDirectory(null);
        }

        public static string GetDynamicPluginsDirectory(string append)
        {
            return GetDirectory("plugins", append);
        }

        private static string GetDirectory(string directory, string append)
        {
            // When no per-user application data folder is available, the machine-wide one is used
            // instead.
            string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(baseDir))
            {
                baseDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            string path = Path.Combine(baseDir, DataDirectoryName, ApplicationName, directory);
            // This does nothing when the folder exists, so every call can make sure the folder is
            // there before it is returned.
            Directory.CreateDirectory(path);

            // The appended part is only combined, never created. An appended name that is a rooted
            // path replaces the whole result, as Path.Combine does.
            return string.IsNullOrEmpty(append) ? path : Path.Combine(path, append);
        }

        public static string GetDynamicAuditDirectory()
        {
            return GetDirectory("audit", null);
        }
    }
}
