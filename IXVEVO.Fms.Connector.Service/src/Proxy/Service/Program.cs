/*
 * Chooses how the connector runs. With /console or /docker as the first argument, it starts the
 * service in the foreground, blocks until the platform exit signal fires, then stops it. Any other
 * arguments hand a CloudProxyService to the Windows service control manager.
 */
using IXVEVO.Fms.Connector.Service;
using System;
using System.ServiceProcess;

namespace IXVEVO.Fms.Proxy.Service
{
    /// <summary>
    /// Program for the service
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main entry point for the service application.
        /// </summary>
        private static void Main(string[] args)
        {
            var runAsConsole = args.Length != 0 && args[0] == "/console";
            var runAsDockerConsole = args.Length != 0 && args[0] == "/docker";

            if (runAsConsole || runAsDockerConsole)
            {
                // The notifier is created before the service starts, so an exit signal arriving
                // during startup still completes Notification and WaitAll returns at once.
                using (var exitSignalNotifier = new ShutdownEventNotifier())
                {
                    using (var service = new ServiceWrapper())
                    {
                        Console.WriteLine("Running as Console Application.");
                        service.ConsoleStart(args);
                        System.Threading.Tasks.Task.WaitAll(exitSignalNotifier.Notification);
                        Console.Write("Shutting down");
                        service.ConsoleStop();
                        Console.Write("Stopped.");

                    }
                }
            }
            else
            {
                ServiceBase.Run(new CloudProxyService());
            }
        }
    }
}
