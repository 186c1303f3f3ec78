namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The ICMP functions of Windows' IP helper (iphlpapi.dll), which can send an echo from a
    /// chosen source address. Windows-only: elsewhere the first call throws DllNotFoundException.
    /// </summary>
    internal static class SafeNativeMethods
    {
        [DllImport("iphlpapi.dll", SetLastError = true)]
        internal static extern IntPtr IcmpCreateFile();

        [DllImport("iphlpapi.dll", SetLastError = true)]
        internal static extern int IcmpSendEcho2Ex(IntPtr icmpHandle, IntPtr eventHandle, IntPtr apcRoutine, IntPtr apcContext,
            uint sourceAddress, uint destinationAddress, byte[] requestData, short requestSize, ref InteropOption requestOptions,
            IntPtr replyBuffer, int replySize, int timeout);
    }
}
