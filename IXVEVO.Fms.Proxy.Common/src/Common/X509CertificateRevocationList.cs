/*
 * Reads an X.509 certificate revocation list through the Windows CryptoAPI and exposes it as
 * managed data. Either Import overload asks CryptQueryObject for a binary CRL, copies the native
 * CRL_INFO through GetX509CertRevocationListFromCrlInfo into properties, entries and extensions,
 * and then frees the native context. Number, AuthorityKeyId and the delta checks are recomputed
 * from the stored Extensions on each access. ContainsCertificate matches revoked serial numbers,
 * and ToString, Equals and GetHashCode work only on an instance that has been imported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.Common
{
    /// <summary>
    /// One revoked certificate copied out of a native CRL entry. The serial number is uppercase
    /// hex, the date is UTC, and the reason is the formatted extension text, or empty when the
    /// entry has none.
    /// </summary>
    public class X509CertificateRevocationEntry
    {
        public string SerialNumber { get; set; }
        public DateTime RevocationDate { get; set; }
        public string ReasonCode { get; set; }
    }

    public class X509CertificateRevocationList
    {
        public int Version { get; private set; }
        public X500DistinguishedName IssuerName { get; private set; }
        public DateTime ThisUpdate { get; private set; }
        public DateTime NextUpdate { get; private set; }

        /// <summary>
        /// Import appends to this list and to Extensions and never clears them, so importing twice
        /// into one instance keeps the entries of both CRLs.
        /// </summary>
        public IList<X509CertificateRevocationEntry> RevocationEntries { get; private set; }
        public X509ExtensionCollection Extensions { get; private set; }
        public System.Security.Cryptography.Oid SignatureAlgorithm { get; private set; }

        public string AuthorityKeyId
        {
            get
            {
                string result = null;

                var ext = FindAuthorityKeyIdExtension();

                if (ext != null)
                {
                    // Skips the first four bytes of the raw extension value, turns the rest into
                    // dash-separated hex, and swaps every non-hex character for a colon. For
                    // example, remaining bytes 0x1A, 0x2B give "1A-2B" and then "1A:2B". Returns
                    // null when the extension is absent.
                    result = Regex.Replace(BitConverter.ToString(ext.RawData, 4), "[^0-9A-F]", ":", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }

                return result;
            }
        }

        public long Number
        {
            get
            {
                long result = -1;

                var ext = FindCrlNumberExtension();

                if (ext != null)
                {
                    // Skips the first two raw bytes, joins the remaining hex digits, and parses
                    // them as a hex long. For example, remaining bytes 0x01, 0x2C give "012C",
                    // which is 300. More than eight remaining bytes make long.Parse throw
                    // OverflowException. Returns -1 when the extension is absent.
                    var resultValue = Regex.Replace(BitConverter.ToString(ext.RawData, 2), "[^0-9A-F]", string.Empty, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    result = long.Parse(resultValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return result;
            }
        }

        /// <summary>
        /// IssuerName and SignatureAlgorithm stay null until Import runs, and ToString, Equals and
        /// GetHashCode dereference them.
        /// </summary>
        public X509CertificateRevocationList()
        {
            this.RevocationEntries = new List<X509CertificateRevocationEntry>();
            this.Extensions = new X509ExtensionCollection();
        }

        public X509CertificateRevocationList(string fileName)
            : this()
        {
            this.Import(fileName);
        }

        public X509CertificateRevocationList(byte[] rawData)
            : this()
        {
            this.Import(rawData);
        }

        public void Import(string fileName)
        {
            Guard.ArgumentNotNullOrEmpty(fileName, "fileName");

            var context = IntPtr.Zero;
            var fileNamePtr = IntPtr.Zero;

            try
            {
                // The file name goes into unmanaged Unicode memory so the native call gets a
                // stable pointer; finally releases it.
                fileNamePtr = Marshal.StringToHGlobalUni(fileName);

                // The query accepts only CRL content in binary encoding. On success, context
                // receives a CRL context that must be released with CertFreeCRLContext.
                var getCrlContext = NativeMethods.CryptQueryObject(
                    NativeMethods.ObjectType.FileName,
                    fileNamePtr,
                    NativeMethods.ContentType.Crl,
                    NativeMethods.FormatType.Binary,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref context);
                if (!getCrlContext)
                {
                    int errorNumber = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorNumber);
                }

                // PtrToStructure copies the context and then follows pCrlInfo. The pointers inside
                // crlInfo still lead into native memory owned by the context, so the conversion
                // below must finish before finally frees that context.
                var crlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(
                    context,
                    typeof(NativeMethods.CRL_CONTEXT));
                var crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(
                    crlContext.pCrlInfo,
                    typeof(NativeMethods.CRL_INFO)); 

                this.GetX509CertRevocationListFromCrlInfo(crlInfo);
            }
            finally
            {
                // context stays zero when the query failed, so only a context that was actually
                // created is freed.
                if (!context.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(context);
                }

                if (!fileNamePtr.Equals(IntPtr.Zero))
                {
                    Marshal.FreeHGlobal(fileNamePtr);
                }
            }
        }

        public void Import(byte[] rawData)
        {
            Guard.ArgumentNotNull(rawData, "rawData");

            var rawDataHandle = new GCHandle();
            var crlBlobHandle = new GCHandle();

            var context = IntPtr.Zero;

            try
            {
                // Pinning stops the garbage collector from moving the array while native code
                // reads it through pbData.
                rawDataHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                var crlBlob = new NativeMethods.CRYPTOAPI_BLOB() { cbData = rawData.Length, pbData = rawDataHandle.AddrOfPinnedObject() };
                // The blob struct is boxed and pinned too, because its own address is passed as
                // the object to query.
                crlBlobHandle = GCHandle.Alloc(crlBlob, GCHandleType.Pinned);

                var getCrlContext = NativeMethods.CryptQueryObject(
                    NativeMethods.ObjectType.Blob,
                    crlBlobHandle.AddrOfPinnedObject(),
                    NativeMethods.ContentType.Crl,
                    NativeMethods.FormatType.Binary,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref context);

                if (!getCrlContext)
                {
                    int errorNumber = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errorNumber);
                }

                var crlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(
                    context,
                    typeof(NativeMethods.CRL_CONTEXT));
                var crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(
                    crlContext.pCrlInfo,
                    typeof(NativeMethods.CRL_INFO));

                this.GetX509CertRevocationListFromCrlInfo(crlInfo);
            }
            finally
            {
                // A default GCHandle reports IsAllocated as false, so handles that were never
                // allocated, because an earlier step threw, are skipped.
                if (rawDataHandle.IsAllocated)
                {
                    rawDataHandle.Free();
                }

                if (crlBlobHandle.IsAllocated)
                {
                    crlBlobHandle.Free();
                }

                if (!context.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(context);
                }
            }
        }

        public bool ContainsCertificate(X509Certificate2 certToCheck)
        {
            var result = false;

            if (certToCheck != null)
            {
                // Plain case-sensitive string equality, so a match needs certToCheck.SerialNumber
                // in the same uppercase, zero-padded hex that GetCertSerialNumberFromEntry
                // produces. A null certificate gives false.
                var entry = this.RevocationEntries.FirstOrDefault(e => e.SerialNumber == certToCheck.SerialNumber);

                result = entry != null;
            }

            return result;
        }

        public bool HasDeltaCertificateRevocationList
        {
            get
            {
                // True when any stored extension has OID 2.5.29.46.
                return this.FindDeltaCrlExtension() != null;
            }
        }
	 
        public Uri DeltaCertificateRevocationListUri
        {
            get
            {
                // If the CRL is not a delta CRL then a delta CRL uri is not applicable so just return null
                var deltaExtension = this.FindDeltaCrlExtension();
                if (deltaExtension == null)
                {
                    return null;
                }

                // In case the CRL has more than one URI specified, only the first one is returned.
                return deltaExtension.GetCertificateRevocationListUris().FirstOrDefault();
            }
        }

        public override string ToString()
        {
            var result = string.Empty;

            result += GetFieldDisplayString("Version", this.Version);
            result += GetFieldDisplayString("Issuer", this.IssuerName.Format(false));
            result += GetFieldDisplayString("This Update", this.ThisUpdate);
            result += GetFieldDisplayString("Next Update", this.NextUpdate);
            result += GetFieldDisplayString("Signature Algorithm", string.Format(CultureInfo.InvariantCulture, "{0}({1})", this.SignatureAlgorithm.FriendlyName, this.SignatureAlgorithm.Value));
            result += GetFieldDisplayString("Number Of Entries", this.RevocationEntries.Count);

            // Number and AuthorityKeyId are printed only when their extension exists, so the -1
            // and null fallbacks never show up in the text.
            if (this.FindCrlNumberExtension() != null)
            {
                result += GetFieldDisplayString("CRL Number", this.Number);
            }

            if (this.FindAuthorityKeyIdExtension() != null)
            {
                result += GetFieldDisplayString("Authority Key Id", this.AuthorityKeyId);
            }

            if (this.Extensions.Count > 0)
            {
                result += "[Extensions]" + Environment.NewLine;

                foreach (X509Extension ext in this.Extensions)
                {
                    result += string.Format(CultureInfo.InvariantCulture, "* {0}({1}):{2}", ext.Oid.FriendlyName, ext.Oid.Value, Environment.NewLine);
                    result += string.Format(CultureInfo.InvariantCulture, "  {0}{1}", ext.Format(true), Environment.NewLine);
                }
            }

            return result;
        }

        private static string GetFieldDisplayString(string fieldTitle, object fieldValue)
        {
            // For example, ("Version", 2) gives "[Version]", a newline, "  2", and two newlines,
            // so each field ends with a blank line.
            return string.Format(CultureInfo.InvariantCulture, "[{0}]{2}  {1}{2}{2}", fieldTitle, fieldValue, Environment.NewLine);
        }

        public override int GetHashCode()
        {
            // XOR makes the result independent of the order of entries and extensions.
            var result = this.Version.GetHashCode() ^ this.IssuerName.Name.GetHashCode() ^ this.ThisUpdate.GetHashCode() ^ this.NextUpdate.GetHashCode() ^ this.SignatureAlgorithm.Value.GetHashCode();

            foreach (var entry in this.RevocationEntries)
            {
                var entryHashCode = entry.SerialNumber.GetHashCode();
                result = result ^ entryHashCode;
            }

            foreach (X509Extension ext in this.Extensions)
            {
                var extHashCode = ext.Oid.FriendlyName.GetHashCode();
                result = result ^ extHashCode;
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // An exact type match, so an instance of a subclass is never equal to this type.
            if (obj.GetType() != typeof(X509CertificateRevocationList))
            {
                return false;
            }

            var crl = (X509CertificateRevocationList)obj;

            // Entries and extensions are compared by count only, while header fields, Number and
            // AuthorityKeyId are compared by value.
            var result = this.Version.Equals(crl.Version) && this.IssuerName.Name.Equals(crl.IssuerName.Name) && this.ThisUpdate.Equals(crl.ThisUpdate) && this.NextUpdate.Equals(crl.NextUpdate) && this.SignatureAlgorithm.Value.Equals(crl.SignatureAlgorithm.Value) && this.Extensions.Count == crl.Extensions.Count && this.RevocationEntries.Count == crl.RevocationEntries.Count && this.Number == crl.Number && this.AuthorityKeyId == crl.AuthorityKeyId;

            return result;
        }

        private void GetX509CertRevocationListFromCrlInfo(NativeMethods.CRL_INFO crlInfo)
        {
            this.Version = crlInfo.dwVersion;
            this.ThisUpdate = GetDateTimeFromFiletime(crlInfo.ThisUpdate);
            this.NextUpdate = GetDateTimeFromFiletime(crlInfo.NextUpdate);
            this.SignatureAlgorithm = new System.Security.Cryptography.Oid(crlInfo.SignatureAlgorithm.pszObjId);

            var issuerName = new byte[crlInfo.Issuer.cbData];
            // The issuer bytes are copied into a managed array before the native context is freed.
            Marshal.Copy(crlInfo.Issuer.pbData, issuerName, 0, crlInfo.Issuer.cbData);
            this.IssuerName = new X500DistinguishedName(issuerName);

            // Get each revocation entry from array of Entries
            var currEntryPtr = crlInfo.rgCRLEntry;
            // Walks the contiguous native entry array one element at a time. The stride is
            // Marshal.SizeOf(CRL_ENTRY), so that struct's layout must match the native one. Using
            // ToInt64 keeps the pointer arithmetic valid in 32-bit and 64-bit processes.
            for (int i = 0; i < crlInfo.cCRLEntry; i++)
            {
                var currEntry = (NativeMethods.CRL_ENTRY)Marshal.PtrToStructure(currEntryPtr, typeof(NativeMethods.CRL_ENTRY));

                this.RevocationEntries.Add(
                    new X509CertificateRevocationEntry()
                    {
                        SerialNumber = GetCertSerialNumberFromEntry(currEntry),
                        ReasonCode = GetReasonCodeFromEntry(currEntry),
                        RevocationDate = GetDateTimeFromFiletime(currEntry.RevocationDate)
                    });

                currEntryPtr = new IntPtr(currEntryPtr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CRL_ENTRY)));
            }

            // Get each extension from array of Extensions
            var currExtensionPtr = crlInfo.rgExtension;
            // Same walk over the extension array, with CERT_EXTENSION as the stride.
            for (int i = 0; i < crlInfo.cExtension; i++)
            {
                this.Extensions.Add(GetX509ExtensionFromNativePointer(currExtensionPtr));

                currExtensionPtr = new IntPtr(currExtensionPtr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CERT_EXTENSION)));
            }
        }

        /// <summary>
        /// Copies the extension value bytes out of native memory and builds a managed X509Extension
        /// with its OID string and critical flag.
        /// </summary>
        private static X509Extension GetX509ExtensionFromNativePointer(IntPtr nativeExtensionPtr)
        {
            var currExtension = (NativeMethods.CERT_EXTENSION)Marshal.PtrToStructure(nativeExtensionPtr, typeof(NativeMethods.CERT_EXTENSION));

            var extValue = new byte[currExtension.Value.cbData];
            Marshal.Copy(currExtension.Value.pbData, extValue, 0, extValue.Length);

            return new X509Extension(currExtension.pszObjId, extValue, currExtension.fCritical);
        }

        private static string GetCertSerialNumberFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            var serialNumberText = string.Empty;
            var currSerialNumberBytePtr = currEntry.SerialNumber.pbData;
            for (int j = 0; j < currEntry.SerialNumber.cbData; j++)
            {
                // Each byte is prepended, so the output is in reverse native order. For example,
                // native bytes 0x0A, 0x01 become "0A" and then "010A". PadLeft turns a single
                // digit such as "A" into "0A".
                serialNumberText = Marshal.ReadByte(currSerialNumberBytePtr).ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0') + serialNumberText;
                currSerialNumberBytePtr = new IntPtr(currSerialNumberBytePtr.ToInt64() + Marshal.SizeOf(typeof(byte)));
            }

            return serialNumberText;
        }

        private static string GetReasonCodeFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            string reasonCodeAsString = string.Empty;

            var reasonCodeExt = NativeMethods.CertFindExtension("2.5.29.21", currEntry.cExtension, currEntry.rgExtension);
            if (!reasonCodeExt.Equals(IntPtr.Zero))
            {
                var reasonCode = GetX509ExtensionFromNativePointer(reasonCodeExt);

                if (reasonCode != null)
                {
                    reasonCodeAsString = reasonCode.Format(false);
                }
            }

            return reasonCodeAsString;
        }

        private static DateTime GetDateTimeFromFiletime(NativeMethods.FILETIME fileTime)
        {
            // The high word's four bytes are zero-padded to eight and read back as a long, then
            // shifted up 32 bits. The low word is OR-ed in as 32 unsigned bits. For example, high
            // 1 and low 5 give 4294967301 ticks of 100 ns from 1601, read as UTC.
            var buffer = BitConverter.GetBytes(fileTime.dwHighDateTime);
            Array.Resize(ref buffer, 8);
            var fileTimeAsLong = BitConverter.ToInt64(buffer, 0);

            fileTimeAsLong <<= 32;
            fileTimeAsLong |= (uint)fileTime.dwLowDateTime;

            return DateTime.FromFileTimeUtc(fileTimeAsLong);
        }

        /// <summary>
        /// When several extensions share the OID, only the first one counts; the two Find methods
        /// below follow the same rule.
        /// </summary>
        private X509Extension FindDeltaCrlExtension()
        {
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.46").FirstOrDefault();
        }

        private X509Extension FindAuthorityKeyIdExtension()
        {
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.35").FirstOrDefault();
        }

        private X509Extension FindCrlNumberExtension()
        {
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.20").FirstOrDefault();
        }
    }
}
