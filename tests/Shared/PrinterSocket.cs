using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IXVEVO.Fms.Tests
{
    /// <summary>The printer stand-in's SNMP agent, answering on a socket of the test's own.</summary>
    internal static class PrinterSocket
    {
        /// <summary>Answers each request that reaches the socket, on a thread of its own, until the socket is closed.</summary>
        public static void Serve(UdpClient printer, Printer.Agent agent)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var answer = agent.Answer(printer.Receive(ref from));
                        if (answer != null)
                        {
                            printer.Send(answer, answer.Length, from);
                        }
                    }
                }
                catch (System.ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }
    }
}
