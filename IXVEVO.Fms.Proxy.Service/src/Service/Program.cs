/*
 * Chooses how the connector runs. It runs as a console process when the first argument is "debug"
 * or JACC_DEBUG is defined, and otherwise under the service control manager. With the variable, it
 * creates running.txt and blocks until that file is deleted, then stops the service.
 */
namespace IXVEVO.Fms.Proxy.Service
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading;
    using IXVEVO.Fms.Proxy.Common;

    internal static class Program
    {
        private static AutoResetEvent shutdownEvent = new AutoResetEvent(false);
        private static FileSystemWatcher watcher = new FileSystemWatcher();

        /// <summary>
        /// Disabling events first keeps later deletions from signalling again. The AutoResetEvent
        /// releases the single WaitOne in Main.
        /// </summary>
        private static void OnDeleted(object source, FileSystemEventArgs e)
        {
            watcher.EnableRaisingEvents = false;
            shutdownEvent.Set();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters")]
        private static void Main(string[] args)
        {
            // Exact, case-sensitive match; any defined JACC_DEBUG value also selects the console
            // path.
            var debug = (args.Length > 0 && args[0] == "debug");

            bool debugFromVar = Environment.GetEnvironmentVariable("JACC_DEBUG") != null;

            if (debug || debugFromVar)
            {
                using (ServiceWrapper sw = new ServiceWrapper())
                {
                    // Passing null makes the service read the installer file name from the process
                    // command line.
                    sw.MyStart(null);

                    if (debug)
                    {
                        Console.WriteLine("Running cloud proxy as exe.");
                        Console.Write("Press any key to exit...");
                        Console.ReadLine();
                    }
                    else if (debugFromVar)
                    {
                        // This means the cloud proxy was stopped in linux and we want the windows service
                        // to also quit
                        const string runningName = "running.txt";
                        // Dispose closes the handle at once so the file can later be deleted, and
                        // that deletion is what ends the wait.
                        File.Create(Environment.CurrentDirectory + Path.DirectorySeparatorChar + runningName).Dispose();

                        watcher.Path = Environment.CurrentDirectory;

                        watcher.IncludeSubdirectories = false;

                        watcher.Filter = runningName;
                        watcher.Deleted += OnDeleted;
                        watcher.EnableRaisingEvents = true;

                        shutdownEvent.WaitOne();
                    }

                    sw.MyStop();
                }
            }
            else
            {
                ServiceBase.Run(new CloudProxyService(ConfigFile.Instance));
            }
        }
    }
}
