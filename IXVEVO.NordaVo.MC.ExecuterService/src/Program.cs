using System.ServiceProcess;

namespace IXVEVO.NordaVo.MC.ExecuterService
{
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
            { 
                new Service1() 
            };
            // Blocks while the service runs; launched outside the service control manager, it runs
            // nothing.
            ServiceBase.Run(ServicesToRun);
        }

    }
}
