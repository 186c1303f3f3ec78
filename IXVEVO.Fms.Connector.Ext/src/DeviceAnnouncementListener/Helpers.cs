/*
 * Lazily creates and caches an ICMP handle and the marshaled size of Reply. It also declares the
 * sequential structs that carry an ICMP reply and its options across the native boundary.
 */
namespace IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener
{
    using System;
    using System.Runtime.InteropServices;
    public static class Interop
    {
        private static IntPtr? icmpHandle;
        private static int? _replyStructLength;

        public static IntPtr IcmpHandle
        {
            get
            {
                if (!icmpHandle.HasValue)
                {
                    // Created on first read through SafeNativeMethods and returned unchanged on
                    // every later read.
                    icmpHandle = SafeNativeMethods.IcmpCreateFile();
                }

                return icmpHandle.GetValueOrDefault();
            }
        }

        public static int ReplyMarshalLength
        {
            get
            {
                if (!_replyStructLength.HasValue)
                {
                    _replyStructLength = Marshal.SizeOf(typeof(Reply));
                }

                return _replyStructLength.GetValueOrDefault();
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct InteropOption
    {
        public byte TimeToLive { get; set; }

        public byte TypeOfService { get; set; }

        public byte Options { get; set; }

        public byte OptionsSize { get; set; }

        public IntPtr OptionsData { get; set; }
    }

    /// <summary>
    /// Sequential layout marshals the properties' backing fields in declaration order, so
    /// reordering them would misread the native reply. ReplyMarshalLength is the size of this
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Reply
    {
        public uint Address { get; set; }

        public int Status { get; set; }

        public int Roundtrip { get; set; }

        public short DataSize { get; set; }

        public short Reserved { get; set; }

        public IntPtr DataPointer { get; set; }

        public InteropOption Options { get; set; }
    }
}
