using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// The crypt32 (Windows CryptoAPI) calls and structures that X509CertificateRevocationList
    /// reads a CRL with.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>
        /// CERT_QUERY_OBJECT_FILE makes pvObject a file path, and CERT_QUERY_OBJECT_BLOB makes it a
        /// pointer to a CRYPTOAPI_BLOB. The flags are bit masks: 1 &lt;&lt; 3 = 8 and 1 &lt;&lt; 1
        /// = 2.
        /// </summary>
        public const int CERT_QUERY_OBJECT_FILE = 1;
        public const int CERT_QUERY_OBJECT_BLOB = 2;
        public const int CERT_QUERY_CONTENT_FLAG_CRL = 1 << 3;
        public const int CERT_QUERY_FORMAT_FLAG_BINARY = 1 << 1;

        /// <summary>
        /// X.509 extension OIDs, passed to CertFindExtension as ANSI strings.
        /// </summary>
        public const string szOID_CRL_REASON_CODE = "2.5.29.21";
        public const string szOID_CRL_DIST_POINT = "2.5.29.31";
        public const string szOID_AUTHORITY_INFO_ACCESS = "1.3.6.1.5.5.7.1.1";

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the cause of a false return. Output
        /// pointers that are not wanted may be IntPtr.Zero. A CRL context returned in ppvContext
        /// must be freed with CertFreeCRLContext.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptQueryObject(
            int dwObjectType,
            IntPtr pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            IntPtr pdwMsgAndCertEncodingType,
            IntPtr pdwContentType,
            IntPtr pdwFormatType,
            IntPtr phCertStore,
            IntPtr phMsg,
            ref IntPtr ppvContext);

        /// <summary>
        /// Call this once per context; the CRL_INFO and extensions read through the context are
        /// invalid afterwards.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertFreeCRLContext(IntPtr pCrlContext);

        /// <summary>
        /// Returns a pointer into rgExtensions, or IntPtr.Zero when the OID is absent. The pointer
        /// lives only as long as its context.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr CertFindExtension(
            [MarshalAs(UnmanagedType.LPStr)] string pszObjId,
            int cExtensions,
            IntPtr rgExtensions);

        /// <summary>
        /// These layouts must match the native structs field for field. DWORD maps to int and
        /// pointers to IntPtr, so the layouts hold in both 32- and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPTOAPI_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// A 64-bit count of 100-ns ticks split in two halves: ((long)high &lt;&lt; 32) |
        /// (uint)low.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FILETIME
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            public CRYPTOAPI_BLOB Parameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_CONTEXT
        {
            public int dwCertEncodingType;
            public IntPtr pbCrlEncoded;
            public int cbCrlEncoded;
            /// <summary>
            /// Read with Marshal.PtrToStructure&lt;CRL_INFO&gt;.
            /// </summary>
            public IntPtr pCrlInfo;
            public IntPtr hCertStore;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_INFO
        {
            public int dwVersion;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPTOAPI_BLOB Issuer;
            public FILETIME ThisUpdate;
            public FILETIME NextUpdate;
            /// <summary>
            /// cCRLEntry CRL_ENTRY structs start at rgCRLEntry, each
            /// Marshal.SizeOf&lt;CRL_ENTRY&gt;() bytes apart.
            /// </summary>
            public int cCRLEntry;
            public IntPtr rgCRLEntry;
            public int cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CRL_ENTRY
        {
            public CRYPTOAPI_BLOB SerialNumber;
            public FILETIME RevocationDate;
            public int cExtension;
            public IntPtr rgExtension;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CERT_EXTENSION
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            /// <summary>
            /// Marshals as a 4-byte Win32 BOOL.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fCritical;
            public CRYPTOAPI_BLOB Value;
        }
    }
}
