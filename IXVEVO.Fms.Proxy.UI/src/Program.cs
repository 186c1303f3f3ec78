using System;
using System.Windows.Forms;
using System.Threading;

namespace IXVEVO.Fms.Proxy.UI
{
    static class Program
    {   
        [STAThread]
        static void Main(String[] args)
        {
            Boolean createdNew = true;
            // The named mutex allows one running copy; createdNew is false when another process
            // already holds it.
            using (Mutex mutex = new Mutex(true, "JetAdminCloudConnector", out createdNew))
            {
                if (createdNew)
                {
                    Boolean startConfig = false;
                    // A first argument of "/m", in any case, opens the configuration window at
                    // startup.
                    if (args != null && args.Length > 0 && args[0] != null && "/m".Equals(args[0], StringComparison.CurrentCultureIgnoreCase))
                    {
                        startConfig = true;
                    }

                    ConnectorCom connectorCom = new ConnectorCom();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Notify form = new Notify(connectorCom, startConfig);
                    // Blocks until the tray form closes, so the mutex stays held for the whole
                    // run.
                    Application.Run(form);

                }
                else
                {
                    // Another process already has the mutex, so don't create a new one of this app
                    // This could happen on loading, or if the user attempts to start another instance
                    return;
                }
            }

        }
    }
}
