namespace IXVEVO.Fms.Connector.Monitor
{
    using System.ServiceProcess;
    using DependencyInjection;
    using IXVEVO.Fms.Connector.Monitor.DependencyInjection;

    /// <summary>
    /// Defines the program entry point.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Run as service
            ServiceBase.Run(new ServiceBase[]
                            {
                                new MonitorService(new MonitorContainerFactory())
                            });
        }
    }
}
