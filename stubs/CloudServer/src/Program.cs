// Stand-in for the cloud service (a plain program, not the real service): see CloudService.cs.
using System;
using System.Threading;

namespace CloudServer
{
    public static class Program
    {
        /// <summary>
        /// CloudServer.exe &lt;port&gt; &lt;registrationKey&gt; [journalFile]: serves on http://127.0.0.1:&lt;port&gt;/
        /// until stopped (Enter, Ctrl+C or SIGTERM), writing each request it gets to the console and,
        /// if named, the journal file.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: CloudServer.exe <port> <registrationKey> [journalFile]");
                return 2;
            }

            using (var service = new CloudService(port, args[1], args.Length > 2 ? args[2] : null))
            {
                service.Start();
                service.StartXmpp(port + 1);
                Console.WriteLine("CloudServer XMPP listening on 127.0.0.1:" + (port + 1));
                Console.WriteLine("CloudServer listening on " + service.BaseAddress + ", accepting registration key " + args[1]);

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
