using System.ServiceProcess;

namespace IXVEVO.NordaVo.ManagementConsole.ClientService
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        private static void Main()
        {
            var ServicesToRun = new ServiceBase[] { new NordaVoClientService() };
            // Blocks until stopped; works only when launched by the service control manager.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
