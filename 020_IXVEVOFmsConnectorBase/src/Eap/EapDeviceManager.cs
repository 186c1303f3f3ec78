using System.IO;

namespace IXVEVO.Fms.Connector.Base.Eap
{
    /// <summary>
    /// The folders of the device library: its configuration, its data and its communication trace.
    /// A null folder keeps the one set before; each folder given is created.
    /// </summary>
    public static class EapDeviceManager
    {
        public static string ConfigurationDirectory { get; private set; }

        public static string DataDirectory { get; private set; }

        public static string TraceDirectory { get; private set; }

        public static void InitializeDirectories(string configurationDirectory, string dataDirectory, string traceDirectory)
        {
            ConfigurationDirectory = Create(configurationDirectory) ?? ConfigurationDirectory;
            DataDirectory = Create(dataDirectory) ?? DataDirectory;
            TraceDirectory = Create(traceDirectory) ?? TraceDirectory;
        }

        private static string Create(string directory)
        {
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }
    }
}
