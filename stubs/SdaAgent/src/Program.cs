// Stand-in for the Smart Device Agent program (see Agent): announces one USB device and serves it until stopped.
namespace SdaAgent
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public static class Program
    {
        private const string Usage = "usage: SdaAgent.exe <Connector external API url> <directory> [--serial S] [--model M] [--manufacturer M] [--device-id ID]";

        /// <summary>
        /// Announces the device (--serial, --model, --manufacturer) unless --device-id names the id to connect with,
        /// connects to MainHub and answers relayed requests from the directory until the connection closes or the
        /// program is stopped (Enter, Ctrl+C or SIGTERM).
        /// </summary>
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string> { { "--serial", "SDA0000001" }, { "--model", "IXVEVO USB Printer" }, { "--manufacturer", "IXVEVO" } };
            var positional = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--", StringComparison.Ordinal) && i + 1 < args.Length)
                {
                    options[args[i]] = args[++i];
                }
                else
                {
                    positional.Add(args[i]);
                }
            }

            if (positional.Count != 2)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (var agent = new Agent(positional[0], positional[1], Console.Out))
            using (var stop = new ManualResetEventSlim())
            {
                try
                {
                    options.TryGetValue("--device-id", out string deviceId);
                    deviceId = deviceId ?? agent.AnnounceAsync(options["--manufacturer"], options["--model"], options["--serial"]).Result;
                    if (deviceId == null)
                    {
                        Console.WriteLine("the Connector gave no device id to connect with");
                        return 1;
                    }

                    agent.ConnectAsync(deviceId).Wait();
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine("failed: " + ex.GetBaseException().Message);
                    return 1;
                }

                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                if (!Console.IsInputRedirected)
                {
                    new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
                }

                agent.Closed.ContinueWith(t => stop.Set());
                stop.Wait();
                Console.WriteLine("stopped");
                return 0;
            }
        }
    }
}
