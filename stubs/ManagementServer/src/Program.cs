// Stand-in for the remote NordaVo management server (a plain program, not the real server): see ManagementService.cs.
using System;
using System.Threading;

namespace ManagementServer
{
    public static class Program
    {
        /// <summary>
        /// ManagementServer.exe &lt;port&gt; [uploadFolder]: serves on http://127.0.0.1:&lt;port&gt;/ until stopped
        /// (Enter, Ctrl+C or SIGTERM), writing each call it gets to the console.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ManagementServer.exe <port> [uploadFolder]");
                return 2;
            }

            using (var service = new ManagementService(port, args.Length > 1 ? args[1] : "Uploads"))
            {
                service.Start();
                Console.WriteLine("ManagementServer listening on " + service.BaseAddress + " (NordaVoClientService, NordaVoFileTransferService, Tester/)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                if (!Console.IsInputRedirected)
                {
                    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
                }

                stop.Wait();
            }

            return 0;
        }
    }
}
