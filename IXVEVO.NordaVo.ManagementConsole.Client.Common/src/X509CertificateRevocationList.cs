/*
 * Loads a certificate revocation list through the Windows CryptoAPI and exposes it as managed
 * data. Each Import overload passes a file or byte blob to CryptQueryObject, follows the returned
 * CRL_CONTEXT to its CRL_INFO, and hands it to GetX509CertRevocationListFromCrlInfo. That method
 * copies every field into properties and lists before Import frees the native context. Number,
 * AuthorityKeyId and the delta-CRL properties are computed on each read by looking up an extension
 * by OID in Extensions. ToString, Equals and GetHashCode dereference IssuerName and
 * SignatureAlgorithm, so they need a completed Import first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Security;
using IXVEVO.NordaVo.ManagementConsole;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    public class X509CertificateRevocationList
    {
        /// <summary>
        /// Both collections are created here because the import code only ever appends to them. A
        /// second Import on the same object therefore adds to the entries and extensions already
        /// loaded.
        /// </summary>
        public X509CertificateRevocationList()
        {
            RevocationEntries = new List<X509CertificateRevocationEntry>();
            Extensions = new X509ExtensionCollection();
        }

        /// <summary>
        /// Any failure from Import propagates out of the constructor, for example a Win32Exception
        /// when CryptQueryObject rejects the file.
        /// </summary>
        public X509CertificateRevocationList(string fileName) : this()
        {
            Import(fileName);
        }

        public X509CertificateRevocationList(byte[] rawData) : this()
        {
            Import(rawData);
        }

        /// <summary>
        /// Holds the dwVersion value exactly as CRL_INFO reports it, with no adjustment.
        /// </summary>
        public int Version
        {
            get;
            private set;
        }

        public X500DistinguishedName IssuerName
        {
            get;
            private set;
        }

        /// <summary>
        /// Set from FromFileTimeUtc, so the value has DateTimeKind.Utc.
        /// </summary>
        public DateTime ThisUpdate
        {
            get;
            private set;
        }

        /// <summary>
        /// Converted like ThisUpdate. A zero FILETIME maps to the FILETIME epoch, not to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime NextUpdate
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled in the native array's order. Each entry carries the serial number as big-endian
        /// uppercase hex.
        /// </summary>
        public IList<X509CertificateRevocationEntry> RevocationEntries
        {
            get;
            private set;
        }

        public X509ExtensionCollection Extensions
        {
            get;
            private set;
        }

        public Oid SignatureAlgorithm
        {
            get;
            private set;
        }

        public bool HasDeltaCertificateRevocationList
        {
            get
            {
                return (FindDeltaCrlExtension() != null);
            }
        }

        /// <summary>
        /// Returns null when the extension is missing. It also returns null when
        /// GetCertificateRevocationListUris yields no URIs, because FirstOrDefault has nothing to
        /// take.
        /// </summary>
        public Uri DeltaCertificateRevocationListUri
        {
            get
            {
                X509Extension ext = FindDeltaCrlExtension();

                if (ext == null)
                {
                    return null;
                }

                return ext.GetCertificateRevocationListUris().FirstOrDefault();
            }
        }

        public string AuthorityKeyId
        {
            get
            {
                // The first four bytes of the raw value are skipped. Every dash that BitConverter
                // puts between bytes is then turned into a colon by the regex, so bytes 0A 1B 2C
                // after that offset become "0A:1B:2C".
                X509Extension authorityKeyIdExt = FindAuthorityKeyIdExtension();
                if (authorityKeyIdExt != null)
                {
                    return Regex.Replace(BitConverter.ToString(authorityKeyIdExt.RawData, 4), "[^0-9A-F]", ":", RegexOptions.IgnoreCase);
                }

                return null;
            }
        }

        public long Number
        {
            get
            {
                // Stays -1 when the CRL has no CRL number extension.
                long number = -1;
                X509Extension cnle = FindCrlNumberExtension();
                if (cnle != null)
                {
                    // Skips two header bytes of the raw value and strips the dashes. Raw 02-01-2A
                    // leaves "2A", which parses as 42. More than sixteen hex digits make
                    // Int64.Parse throw OverflowException.
                    string valueString = Regex.Replace(BitConverter.ToString(cnle.RawData, 2), "[^0-9A-F]", string.Empty, RegexOptions.IgnoreCase);
                    number = Int64.Parse(valueString, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return number;
            }
        }

        public void Import(string fileName)
        {
            IntPtr crlContext = IntPtr.Zero;
            IntPtr fileNamePtr = IntPtr.Zero;
            try
            {
                // CryptQueryObject takes the path as an unmanaged wide string. The buffer is freed
                // in the finally block.
                fileNamePtr = Marshal.StringToHGlobalUni(fileName);
                if (!NativeMethods.CryptQueryObject(NativeMethods.CERT_QUERY_OBJECT_FILE,
                    fileNamePtr,
                    8,
                    2,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref crlContext))
                {
                    // Converts the native failure code into a Win32Exception. The finally block
                    // still frees whatever was allocated.
                    int win32Error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(win32Error);
                }

                // Reads the CRL_CONTEXT that CryptQueryObject allocated, then follows its pCrlInfo
                // pointer to the CRL_INFO it owns.
                NativeMethods.CRL_CONTEXT nativeCrlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(crlContext, typeof(NativeMethods.CRL_CONTEXT));
                NativeMethods.CRL_INFO crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(nativeCrlContext.pCrlInfo, typeof(NativeMethods.CRL_INFO));

                // Must finish before the finally block, because every pointer inside crlInfo
                // refers to memory that CertFreeCRLContext releases.
                GetX509CertRevocationListFromCrlInfo(crlInfo);
            }
            finally
            {
                if (!crlContext.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(crlContext);
                }

                if (fileNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileNamePtr);
                }
            }
        }

        public void Import(byte[] rawData)
        {
            // A null array stops here, before any handle is pinned.
            Guard.ArgumentNotNull(rawData, "rawData");
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::Import():"); 

            GCHandle rgbGCHandle = new GCHandle();
            GCHandle blobGCHandle = new GCHandle();
            IntPtr crlContext = IntPtr.Zero;
            try
            {
                // Pinned so the address stored in blob.pbData cannot move while native code reads
                // it.
                rgbGCHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);

                NativeMethods.CRYPTOAPI_BLOB blob = new NativeMethods.CRYPTOAPI_BLOB();
                blob.cbData = rawData.Length;
                blob.pbData = rgbGCHandle.AddrOfPinnedObject();

                // The blob struct is pinned as well, because CryptQueryObject receives its address
                // rather than its contents.
                blobGCHandle = GCHandle.Alloc(blob, GCHandleType.Pinned);

                if (!NativeMethods.CryptQueryObject(NativeMethods.CERT_QUERY_OBJECT_BLOB,
                    blobGCHandle.AddrOfPinnedObject(),
                    8,
                    2,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref crlContext))
                {
                    int win32Error = Marshal.GetLastWin32Error();
                    throw new Win32Exception(win32Error);
                }

                NativeMethods.CRL_CONTEXT nativeCrlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(crlContext, typeof(NativeMethods.CRL_CONTEXT));
                NativeMethods.CRL_INFO crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(nativeCrlContext.pCrlInfo, typeof(NativeMethods.CRL_INFO));

                GetX509CertRevocationListFromCrlInfo(crlInfo);

                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::Import():"); 
            }
            finally
            {
                // A GCHandle made with new is not allocated, so only handles that were actually
                // pinned get freed, even when an early step threw.
                if (rgbGCHandle.IsAllocated)
                {
                    rgbGCHandle.Free();
                }

                if (blobGCHandle.IsAllocated)
                {
                    blobGCHandle.Free();
                }

                if (!crlContext.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(crlContext);
                }
            }
        }

        /// <summary>
        /// A null certificate gives false. Otherwise it compares the certificate's SerialNumber
        /// string ordinally with each entry's serial. This matches only because
        /// GetCertSerialNumberFromEntry builds the same big-endian uppercase hex.
        /// </summary>
        public bool ContainsCertificate(X509Certificate2 certToCheck)
        {
            if (certToCheck == null)
            {
                return false;
            }

            X509CertificateRevocationEntry entry = RevocationEntries.FirstOrDefault(e => e.SerialNumber == certToCheck.SerialNumber);
            return (entry != null);
        }

        /// <summary>
        /// CRL Number and Authority Key Id are shown only when their extension exists, so the -1
        /// and null defaults never appear. Extensions follow as a bullet line and an indented
        /// multi-line formatted value.
        /// </summary>
        public override string ToString()
        {
            string crlStr = string.Empty;
            crlStr += GetFieldDisplayString("Version", Version);
            crlStr += GetFieldDisplayString("Issuer", IssuerName.Format(false));
            crlStr += GetFieldDisplayString("This Update", ThisUpdate);
            crlStr += GetFieldDisplayString("Next Update", NextUpdate);
            crlStr += GetFieldDisplayString("Signature Algorithm", string.Format(CultureInfo.InvariantCulture, "{0}({1})", SignatureAlgorithm.FriendlyName, SignatureAlgorithm.Value));
            crlStr += GetFieldDisplayString("Number Of Entries", RevocationEntries.Count);
            if (FindCrlNumberExtension() != null)
            {
                crlStr += GetFieldDisplayString("CRL Number", Number);
            }

            if (FindAuthorityKeyIdExtension() != null)
            {
                crlStr += GetFieldDisplayString("Authority Key Id", AuthorityKeyId);
            }

            if (Extensions.Count > 0)
            {
                crlStr += "[Extensions]" + Environment.NewLine;
                foreach (X509Extension ext in Extensions)
                {
                    crlStr += string.Format(CultureInfo.InvariantCulture, "* {0}({1}):{2}", ext.Oid.FriendlyName, ext.Oid.Value, Environment.NewLine);
                    crlStr += string.Format(CultureInfo.InvariantCulture, "  {0}{1}", ext.Format(true), Environment.NewLine);
                }
            }

            return crlStr;
        }

        /// <summary>
        /// XOR makes the result ignore the order of entries and extensions. Two identical serial
        /// numbers cancel each other out.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = Version.GetHashCode()
                ^ IssuerName.Name.GetHashCode()
                ^ ThisUpdate.GetHashCode()
                ^ NextUpdate.GetHashCode()
                ^ SignatureAlgorithm.Value.GetHashCode();

            foreach (X509CertificateRevocationEntry entry in RevocationEntries)
            {
                int entryHashCode = entry.SerialNumber.GetHashCode();
                hashCode ^= entryHashCode;
            }

            foreach (X509Extension ext in Extensions)
            {
                int extHashCode = ext.Oid.FriendlyName.GetHashCode();
                hashCode ^= extHashCode;
            }

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An exact type check, so an instance of a derived type never equals this type.
            if (obj.GetType() != typeof(X509CertificateRevocationList))
            {
                return false;
            }

            X509CertificateRevocationList other = (X509CertificateRevocationList)obj;
            // Entries and extensions are compared only by count, not by content. The CRL number
            // and authority key id are compared through their computed properties.
            return Version.Equals(other.Version) &&
                IssuerName.Name.Equals(other.IssuerName.Name) &&
                ThisUpdate.Equals(other.ThisUpdate) &&
                NextUpdate.Equals(other.NextUpdate) &&
                SignatureAlgorithm.Value.Equals(other.SignatureAlgorithm.Value) &&
                Extensions.Count == other.Extensions.Count &&
                RevocationEntries.Count == other.RevocationEntries.Count &&
                Number == other.Number &&
                AuthorityKeyId == other.AuthorityKeyId;
        }

        private static string GetFieldDisplayString(string fieldTitle, object fieldValue)
        {
            // Gives ("Version", 2) as "[Version]", a newline, "  2", and two more newlines, so
            // fields are separated by a blank line.
            return string.Format(CultureInfo.InvariantCulture, "[{0}]{2}  {1}{2}{2}", fieldTitle, fieldValue, Environment.NewLine);
        }

        private static X509Extension GetX509ExtensionFromNativePointer(IntPtr nativeExtensionPtr)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::GetX509ExtensionFromNativePointer():"); 
            // The extension value is copied into a managed array so the X509Extension stays usable
            // after the native context is freed.
            NativeMethods.CERT_EXTENSION nativeExt = (NativeMethods.CERT_EXTENSION)Marshal.PtrToStructure(nativeExtensionPtr, typeof(NativeMethods.CERT_EXTENSION));
            byte[] rawExtVal = new byte[nativeExt.Value.cbData];
            Marshal.Copy(nativeExt.Value.pbData, rawExtVal, 0, rawExtVal.Length);
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::GetX509ExtensionFromNativePointer():");
            return new X509Extension(nativeExt.pszObjId, rawExtVal, nativeExt.fCritical);
        }

        /// <summary>
        /// Empty when the serial blob has zero bytes.
        /// </summary>
        private static string GetCertSerialNumberFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            string serialNumber = string.Empty;

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::GetCertSerialNumberFromEntry():");
            IntPtr dataPtr = currEntry.SerialNumber.pbData;
            for (int i = 0; i < currEntry.SerialNumber.cbData; i++)
            {
                // Each byte goes in front of the string built so far, which reverses the order.
                // Bytes 01 02 0A give "0A0201", turning CryptoAPI's little-endian serial into the
                // big-endian form that X509Certificate2.SerialNumber uses.
                serialNumber = Marshal.ReadByte(dataPtr).ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0') + serialNumber;
                dataPtr = (IntPtr)(dataPtr.ToInt64() + Marshal.SizeOf(typeof(byte)));
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::GetCertSerialNumberFromEntry():");

            return serialNumber;
        }

        /// <summary>
        /// Empty when the entry has no reason-code extension. Otherwise it returns the single-line
        /// text from X509Extension.Format(false).
        /// </summary>
        private static string GetReasonCodeFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            string reasonCode = string.Empty;

            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::GetReasonCodeFromEntry():");
            // CertFindExtension searches only this entry's own extension array and returns a zero
            // pointer when nothing matches.
            IntPtr reasonCodeExtension = NativeMethods.CertFindExtension("2.5.29.21", currEntry.cExtension, currEntry.rgExtension);
            if (!reasonCodeExtension.Equals(IntPtr.Zero))
            {
                X509Extension ext = GetX509ExtensionFromNativePointer(reasonCodeExtension);
                if (ext != null)
                {
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "GetReasonCodeFromEntry():format extn");
                    reasonCode = ext.Format(false);
                    NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "GetReasonCodeFromEntry(): format extn end");
                }
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::GetReasonCodeFromEntry():");

            return reasonCode;
        }

        private static DateTime GetDateTimeFromFiletime(NativeMethods.FILETIME fileTime)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::GetDateTimeFromFiletime():"); 
            // The high half is padded with zero bytes to eight, read back as an Int64 and shifted
            // into the upper 32 bits. High 1 and low 2 give 0x0000000100000002.
            byte[] hftBytes = BitConverter.GetBytes(fileTime.dwHighDateTime);
            Array.Resize(ref hftBytes, 8);

            Int64 longFiletime = BitConverter.ToInt64(hftBytes, 0);
            longFiletime <<= 32;
            // The uint cast zero-extends the low half so it cannot set any of the high 32 bits.
            longFiletime |= (uint)fileTime.dwLowDateTime;
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::GetDateTimeFromFiletime():"); 

            return DateTime.FromFileTimeUtc(longFiletime);
        }

        /// <summary>
        /// Scalar fields are copied first, then the revocation entries, then the CRL-level
        /// extensions. Both lists are appended to, never cleared.
        /// </summary>
        private void GetX509CertRevocationListFromCrlInfo(NativeMethods.CRL_INFO crlInfo)
        {
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::GetX509CertRevocationListFromCrlInfo():"); 
            Version = crlInfo.dwVersion;

            ThisUpdate = GetDateTimeFromFiletime(crlInfo.ThisUpdate);
            NextUpdate = GetDateTimeFromFiletime(crlInfo.NextUpdate);
            SignatureAlgorithm = new Oid(crlInfo.SignatureAlgorithm.pszObjId);

            // The issuer DER bytes are copied into managed memory before X500DistinguishedName is
            // built from them.
            byte[] rgbIssuer = new byte[crlInfo.Issuer.cbData];
            Marshal.Copy(crlInfo.Issuer.pbData, rgbIssuer, 0, crlInfo.Issuer.cbData);
            IssuerName = new X500DistinguishedName(rgbIssuer);
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "GetX509CertRevocationListFromCrlInfo(): list of crl entries get");
            IntPtr ptr = crlInfo.rgCRLEntry;
            for (int i = 0; i < crlInfo.cCRLEntry; i++)
            {
                NativeMethods.CRL_ENTRY crlEntry = (NativeMethods.CRL_ENTRY)Marshal.PtrToStructure(ptr, typeof(NativeMethods.CRL_ENTRY));
                
                RevocationEntries.Add(new X509CertificateRevocationEntry
                {
                    SerialNumber = GetCertSerialNumberFromEntry(crlEntry),
                    ReasonCode = GetReasonCodeFromEntry(crlEntry),
                    RevocationDate = GetDateTimeFromFiletime(crlEntry.RevocationDate)
                });

                // Walks the native array with a stride of Marshal.SizeOf(CRL_ENTRY), so the
                // managed struct layout must match the native size exactly.
                ptr = (IntPtr)(ptr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CRL_ENTRY)));
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "GetX509CertRevocationListFromCrlInfo(): list of crl entries got");
            IntPtr extPtr = crlInfo.rgExtension;
            for (int i = 0; i < crlInfo.cExtension; i++)
            {
                Extensions.Add(GetX509ExtensionFromNativePointer(extPtr));
                extPtr = (IntPtr)(extPtr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CERT_EXTENSION)));
            }
            NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::GetX509CertRevocationListFromCrlInfo():"); 
        }

        private X509Extension FindDeltaCrlExtension()
        {
            // OfType is needed because X509ExtensionCollection is not generic. If several
            // extensions share the OID, the first one wins.
            return Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.46").FirstOrDefault();
        }

        private X509Extension FindAuthorityKeyIdExtension()
        {
            return Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.35").FirstOrDefault();
        }

        private X509Extension FindCrlNumberExtension()
        {
            return Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.20").FirstOrDefault();
        }
    }
}
