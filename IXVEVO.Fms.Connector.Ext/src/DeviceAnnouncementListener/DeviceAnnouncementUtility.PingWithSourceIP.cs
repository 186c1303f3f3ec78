namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;

    public partial class DeviceAnnouncementUtility
    {
        private const int PingTimeoutMilliseconds = 1000;

        /// <summary>
        /// Sends one ICMP echo from the local address to the device and returns the number of
        /// replies (1 when the device answers from that source, else 0). Only IPv4 pairs can be
        /// tried; where the IP helper is missing (off Windows) the failure is logged and 0 returned.
        /// </summary>
        private static int PingWithSourceIP(IPAddress sourceIP, IPAddress deviceIP)
        {
            if (sourceIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork ||
                deviceIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return 0;
            }

            IntPtr reply = IntPtr.Zero;
            try
            {
                int replySize = Interop.ReplyMarshalLength + 32 + 8;
                reply = Marshal.AllocHGlobal(replySize);
                var options = new InteropOption { TimeToLive = 128 };
                byte[] data = new byte[32];
                return SafeNativeMethods.IcmpSendEcho2Ex(Interop.IcmpHandle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                    BitConverter.ToUInt32(sourceIP.GetAddressBytes(), 0), BitConverter.ToUInt32(deviceIP.GetAddressBytes(), 0),
                    data, (short)data.Length, ref options, reply, replySize, PingTimeoutMilliseconds);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                Tracer.WarningMsg("Ping from a source address is not available here", ex);
                return 0;
            }
            finally
            {
                if (reply != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(reply);
                }
            }
        }
    }
}
