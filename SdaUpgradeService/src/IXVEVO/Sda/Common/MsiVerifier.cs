/*
 * Checks that a file carries a signature that Windows accepts and that its signer certificate
 * matches one of two fixed subjects and one of two fixed issuers. ValidateFile fills managed
 * classes laid out like the Win32 WINTRUST_FILE_INFO and WINTRUST_DATA structures. It copies the
 * file info into unmanaged memory that the data block points to and passes both to WinVerifyTrust
 * through P/Invoke. The signer certificate is read and compared only after the platform reports
 * success. Both helper objects own unmanaged memory and are disposed in finally.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using SdaMinClient;

namespace IXVEVO.Sda.Common
{
    public class MsiVerifier : IMsiVerifier
    {
        /// <summary>
        /// Passed as the window handle argument of WinVerifyTrust.
        /// </summary>
        private static readonly IntPtr InvalidHandleValue = new IntPtr(-1);
        private const string WintrustActionGenericVerifyV2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
        /// <summary>
        /// Comparison against these strings is exact and case-sensitive. Any change in spacing,
        /// wording or field order in a renewed certificate makes validation fail.
        /// </summary>
        private const string StandardSubjectName = "CN=IXVEVO Inc., OU=IXVEVO Cyber Security, O=IXVEVO Inc., STREET=1 Example Way, L=Sample City, S=CA, PostalCode=00000, C=US";
        private const string StandardSubjectName2 = "CN=IXVEVO Inc., OU=IXVEVO Cybersecurity, O=IXVEVO Inc., L=Sample City, S=CA, C=US";
        private const string StandardIssuer = "CN=COMODO RSA Code Signing CA, O=COMODO CA Limited, L=Salford, S=Greater Manchester, C=GB";
        private const string StandardIssuer2 = "CN=DigiCert SHA2 High Assurance Code Signing CA, OU=www.digicert.com, O=DigiCert Inc, C=US";

        /// <summary>
        /// Returns false for any WinVerifyTrust result other than Success, including unsigned,
        /// corrupt, expired or revoked cases. Any pairing of the listed subjects and issuers is
        /// accepted: two subjects times two issuers give four valid combinations. Exceptions are
        /// not caught; a null fileName, for instance, throws ArgumentNullException from the
        /// WinTrustData constructor.
        /// </summary>
        public bool ValidateFile(string fileName)
        {
            WinTrustFileInfo fileInfo = null;
            WinTrustData data = null;
            try
            {
                fileInfo = new WinTrustFileInfo(fileName);
                data = new WinTrustData(fileName, fileInfo);
                var guid = new Guid(WintrustActionGenericVerifyV2);
                if (NativeMethods.WinVerifyTrust(InvalidHandleValue, guid, data) == WinVerifyTrustResult.Success)
                {
                    // The file constructor of X509Certificate2 loads the signer certificate from
                    // the file's signature, so only that certificate's names are compared.
                    X509Certificate2 cert = new X509Certificate2(fileName);
                    return (cert.Subject.Equals(StandardSubjectName) || cert.Subject.Equals(StandardSubjectName2)) 
                        && (cert.Issuer.Equals(StandardIssuer) || cert.Issuer.Equals(StandardIssuer2));
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // Runs after WinVerifyTrust has returned, so neither native block is still in use;
                // each Dispose frees its own allocation once.
                fileInfo?.Dispose();
                data?.Dispose();
            }
        }

        /// <summary>
        /// Return codes of WinVerifyTrust. The native LONG is read as uint, so failure codes show
        /// up as values at or above 0x80000000 and only zero counts as success.
        /// </summary>
        internal enum WinVerifyTrustResult : uint
        {
            Success = 0,
            ProviderUnknown = 0x800B0001,
            ActionUnknown = 0x800B0002,
            SubjectFormUnknown = 0x800B0003,
            SubjectNotTrusted = 0x800B0004,
            FileNotSigned = 0x800B0100,
            SubjectExplicitlyDistrusted = 0x800B0111,
            SignatureOrFileCorrupt = 0x80096010,
            SubjectCertExpired = 0x800B0101,
            SubjectCertificateRevoked = 0x800B010C,
            UntrustedRoot = 0x800B0109
        }

        /// <summary>
        /// This enum and the ones below mirror Win32 constants value for value; wintrust.dll reads
        /// these numbers, so they must not be changed.
        /// </summary>
        internal enum WinTrustDataUiChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        internal enum WinTrustDataRevocationChecks : uint
        {
            None = 0x00000000,
            WholeChain = 0x00000001
        }

        internal enum WinTrustDataChoice : uint
        {
            File = 1,
            Catalog = 2,
            Blob = 3,
            Signer = 4,
            Certificate = 5
        }

        /// <summary>
        /// Bit flags combined into ProvFlags; WinTrustData starts with
        /// RevocationCheckChainExcludeRoot and may add DisableMd2AndMd4.
        /// </summary>
        [Flags]
        internal enum WinTrustDataProvFlags : uint
        {
            UseIe4TrustFlag = 0x00000001,
            NoIe4ChainFlag = 0x00000002,
            NoPolicyUsageFlag = 0x00000004,
            RevocationCheckNone = 0x00000010,
            RevocationCheckEndCert = 0x00000020,
            RevocationCheckChain = 0x00000040,
            RevocationCheckChainExcludeRoot = 0x00000080,
            SaferFlag = 0x00000100,
            HashOnlyFlag = 0x00000200,
            UseDefaultOsverCheck = 0x00000400,
            LifetimeSigningFlag = 0x00000800,
            CacheOnlyUrlRetrieval = 0x00001000,
            DisableMd2AndMd4 = 0x00002000
        }

        internal enum WinTrustDataUiContext : uint
        {
            Execute = 0,
            Install = 1
        }

        internal enum WinTrustDataStateAction : uint
        {
            Ignore = 0x00000000,
            Verify = 0x00000001,
            Close = 0x00000002,
            AutoCache = 0x00000003,
            AutoCacheFlush = 0x00000004
        }

        /// <summary>
        /// MarshalAs LPStruct passes the Guid by pointer, and WinTrustData, being a class, is
        /// passed as a pointer to its marshaled copy.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
            internal static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId, [In] WinTrustData pWvtData);
        }

        /// <summary>
        /// Sequential layout makes the four fields marshal in WINTRUST_FILE_INFO order: size, path
        /// pointer, file handle, known-subject pointer. Reordering or adding fields breaks the
        /// native layout. This object owns the path string, which must stay allocated until
        /// WinVerifyTrust returns, because WinTrustData holds only a copy of the pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WinTrustFileInfo : IDisposable
        {
            /// <summary>
            /// Size of the marshaled layout, which the native call reads as the structure size.
            /// </summary>
            uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            IntPtr pszFilePath;
            IntPtr hFile = IntPtr.Zero;
            IntPtr pgKnownSubject = IntPtr.Zero;

            public WinTrustFileInfo(string filePath)
            {
                // Allocates a Unicode string in COM task memory, freed by Dispose or by the
                // finalizer.
                pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
            }

            ~WinTrustFileInfo()
            {
                if (IntPtr.Zero != pszFilePath)
                {
                    Marshal.FreeCoTaskMem(pszFilePath);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Zeroing the pointer after freeing it keeps a later Dispose from freeing it twice.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Marshal.FreeCoTaskMem(pszFilePath);
                    pszFilePath = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Fields follow WINTRUST_DATA order. The defaults ask for no UI, verification of a file
        /// with no kept state, and revocation checking of the chain except its root through
        /// ProvFlags rather than RevocationChecks.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal class WinTrustData : IDisposable
        {
            uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            IntPtr PolicyCallbackData = IntPtr.Zero;
            IntPtr SIPClientData = IntPtr.Zero;
            WinTrustDataUiChoice UIChoice = WinTrustDataUiChoice.None;
            WinTrustDataRevocationChecks RevocationChecks = WinTrustDataRevocationChecks.None;
            WinTrustDataChoice UnionChoice = WinTrustDataChoice.File;
            IntPtr FileInfoPtr = IntPtr.Zero;
            WinTrustDataStateAction StateAction = WinTrustDataStateAction.Ignore;
            IntPtr StateData = IntPtr.Zero;
            /// <summary>
            /// Left null, so it marshals as a null pointer.
            /// </summary>
            String URLReference;
            WinTrustDataProvFlags ProvFlags = WinTrustDataProvFlags.RevocationCheckChainExcludeRoot;
            WinTrustDataUiContext UIContext = WinTrustDataUiContext.Execute;

            /// <summary>
            /// fileName is only checked for null; the path that is actually verified comes from
            /// fileInfo.
            /// </summary>
            internal WinTrustData(string fileName, WinTrustFileInfo fileInfo)
            {
                if (fileName == null)
                    throw new ArgumentNullException("fileName");
                
                OperatingSystem os = Environment.OSVersion;
                // Adds DisableMd2AndMd4 on version 6.1 with a service pack or on any later
                // version. For example, 6.1 with SP1 and 10.0 get the flag, while 6.1 without a
                // service pack and 6.0 do not.
                if (os.Version.Major > 6 ||
                    (os.Version.Major == 6 && os.Version.Minor > 1) ||
                    (os.Version.Major == 6 && os.Version.Minor == 1 && !String.IsNullOrEmpty(os.ServicePack)))
                {
                    ProvFlags |= WinTrustDataProvFlags.DisableMd2AndMd4;
                }

                // Copies fileInfo's fields, including its path pointer, into a fresh unmanaged
                // block. false is passed because the block holds no earlier structure to release.
                // The copy does not own the path string.
                FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
            }

            ~WinTrustData()
            {
                if (IntPtr.Zero != FileInfoPtr)
                {
                    Marshal.FreeCoTaskMem(FileInfoPtr);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Frees only the copied block; the path string it points to stays owned by
                    // WinTrustFileInfo.
                    Marshal.FreeCoTaskMem(FileInfoPtr);
                    FileInfoPtr = IntPtr.Zero;
                }
            }
        }
    }
}
