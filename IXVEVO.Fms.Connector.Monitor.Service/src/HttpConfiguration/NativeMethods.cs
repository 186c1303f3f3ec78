using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Fms.Connector.Monitor.HttpConfiguration
{
    /// <summary>
    /// The HTTP Server API (httpapi.dll) calls and structures that bind a certificate to a port.
    /// Windows only: elsewhere each call throws DllNotFoundException.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Flag 2 sets up httpapi for configuration calls only; HttpTerminate must be given the
        /// same flag to undo it.
        /// </summary>
        public const uint HttpInitializeConfig = 0x00000002;

        /// <summary>
        /// Config id 1 selects the SSL certificate records, keyed by IP address and port; every SSL
        /// call here passes it.
        /// </summary>
        public const int HttpServiceConfigSslCertInfo = 1;

        /// <summary>
        /// Configuration calls need version 1.0; this struct is passed by value to HttpInitialize.
        /// </summary>
        public static readonly HTTPAPI_VERSION HTTPAPI_VERSION_1 = new HTTPAPI_VERSION(1, 0);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern int HttpInitialize(HTTPAPI_VERSION version, uint flags, IntPtr pReserved);

        [DllImport("httpapi.dll", SetLastError = true)]
        public static extern int HttpTerminate(uint flags, IntPtr pReserved);

        /// <summary>
        /// One native function is declared under several names so each can take its own struct by
        /// ref. configInformationLength must be Marshal.SizeOf of that struct.
        /// </summary>
        [DllImport("httpapi.dll", SetLastError = true, EntryPoint = "HttpSetServiceConfiguration")]
        public static extern int HttpSetServiceConfigurationSsl(IntPtr serviceIntPtr, int configId, ref HTTP_SERVICE_CONFIG_SSL_SET pConfigInformation,
                                                                int configInformationLength, IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true, EntryPoint = "HttpDeleteServiceConfiguration")]
        public static extern int HttpDeleteServiceConfigurationSsl(IntPtr serviceIntPtr, int configId, ref HTTP_SERVICE_CONFIG_SSL_SET pConfigInformation,
                                                                   int configInformationLength, IntPtr pOverlapped);

        [DllImport("httpapi.dll", SetLastError = true, EntryPoint = "HttpQueryServiceConfiguration")]
        public static extern int HttpQueryServiceConfigurationSsl(IntPtr serviceIntPtr, int configId, ref HTTP_SERVICE_CONFIG_SSL_QUERY pInputConfigInfo,
                                                                  int inputConfigInfoLength, IntPtr pOutputConfigInfo, int outputConfigInfoLength,
                                                                  out int pReturnLength, IntPtr pOverlapped);

        /// <summary>
        /// Pack 2 keeps the two ushorts at 4 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HTTPAPI_VERSION
        {
            public ushort HttpApiMajorVersion;
            public ushort HttpApiMinorVersion;

            public HTTPAPI_VERSION(ushort majorVersion, ushort minorVersion)
            {
                HttpApiMajorVersion = majorVersion;
                HttpApiMinorVersion = minorVersion;
            }
        }

        /// <summary>
        /// An IPv4 socket address of 16 bytes: family, then port and address in network byte order,
        /// then 8 zero bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SOCKADDR_IN
        {
            public short family;
            public short port;
            public int addr;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_KEY
        {
            /// <summary>
            /// Points to unmanaged memory holding a SOCKADDR_IN; the caller allocates it and frees
            /// it after the call.
            /// </summary>
            public IntPtr saddr;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_SSL_PARAM
        {
            /// <summary>
            /// The count of bytes at pSslHash, the certificate hash that the record binds.
            /// </summary>
            public int SslHashLength;
            public IntPtr pSslHash;
            public Guid AppId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pSslCertStoreName;
            public uint DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultSslCtlIdentifier;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultSslCtlStoreName;
            public uint DefaultFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_SET
        {
            public HTTP_SERVICE_CONFIG_SSL_KEY Key;
            public HTTP_SERVICE_CONFIG_SSL_PARAM Param;
        }

        /// <summary>
        /// Exact looks up one key. Next walks all records by dwToken. Max only marks the end of the
        /// range.
        /// </summary>
        public enum HTTP_SERVICE_CONFIG_QUERY_TYPE
        {
            HttpServiceConfigQueryExact = 0,
            HttpServiceConfigQueryNext,
            HttpServiceConfigQueryMax
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
            /// <summary>
            /// Used only with Next: 0, 1, 2 and so on, until the call reports no more items.
            /// </summary>
            public uint dwToken;
        }
    }
}
