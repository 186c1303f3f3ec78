/*
 * Entry point: a first argument of "debug" runs one upgrade attempt in the console and waits for
 * it; otherwise a service instance is handed to the Service Control Manager.
 */
using System.ServiceProcess;
using SdaMinClient;
using IXVEVO.Sda.Upgrade;

namespace SdaUpgradeService
{
    public static class Program
    {
        public static void Main (string[] args)
        {
            if ((args != null) && (args.Length > 0) && (args[0] == "debug"))
            {
                var upgradeController = new SdaUpgradeController(new SdaSoftwareLoader(new IXVEVO.Sda.Common.MsiVerifier()));
                upgradeController.OnStart();
                upgradeController.Task.Wait();
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new SdaUpgradeService() });
            }
        }
    }
}
