/*
 * Managed view of a certificate revocation list read through CryptoAPI. Import, from a file path
 * or from raw bytes, asks CryptQueryObject for a binary CRL. It then reads the native CRL_CONTEXT
 * and CRL_INFO structures and copies version, update times, signature algorithm, issuer, revoked
 * entries and extensions into managed properties before the native context is freed. Computed
 * properties search the copied extensions by OID value: AuthorityKeyId and Number turn raw bytes
 * into text or a number, and the delta properties reuse the extension URI reader.
 * ContainsCertificate, ToString, Equals and GetHashCode work only on the copied data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

using Oid = System.Security.Cryptography.Oid;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Properties have private setters and are filled only by Import. A new instance has empty
    /// collections and default scalars, with IssuerName and SignatureAlgorithm null until an
    /// import.
    /// </summary>
    public class X509CertificateRevocationList
    {
        public Int32 Version { get; private set; }

        public X500DistinguishedName IssuerName { get; private set; }

        public DateTime ThisUpdate { get; private set; }

        public DateTime NextUpdate { get; private set; }

        public IList<X509CertificateRevocationEntry> RevocationEntries { get; private set; }

        public X509ExtensionCollection Extensions { get; private set; }

        public Oid SignatureAlgorithm { get; private set; }

        /// <summary>
        /// Hex text of the extension's raw bytes from offset 4 on, with BitConverter's '-'
        /// separators turned into ':'. For example, bytes 0xAB, 0x01 after the first four give
        /// "AB:01". The value is null when the extension is absent.
        /// </summary>
        public String AuthorityKeyId
        {
            get
            {
                // Authority Key Id can be found in the extension with a OID of 2.5.29.35
                X509Extension authorityKidExtension = this.FindAuthorityKeyIdExtension();
                if (authorityKidExtension != null)
                {
                    // Format the byte array
                    string arrayDataAsHex = BitConverter.ToString(authorityKidExtension.RawData, 4);
                    // replace the '-' separators with ':'
                    return Regex.Replace(arrayDataAsHex, "[^0-9A-F]", ":", RegexOptions.IgnoreCase);
                }

                return null; // This shouldn't happen but it does for empty CRLs
            }
        }

        public long Number
        {
            get
            {
                // -1 marks a list that has no CRL number extension.
                long number = -1;

                X509Extension crlNumberExtension = this.FindCrlNumberExtension();
                if (crlNumberExtension != null)
                {
                    // Skip the two byte header of the extension value and parse the remaining bytes as a hex number.
                    string arrayDataAsHex = BitConverter.ToString(crlNumberExtension.RawData, 2);
                    // Removing the separators lets the digits parse as one number: remaining bytes
                    // 0x01, 0x2C give "01-2C", then "012C", which parses to 300. More than eight
                    // bytes cannot fit an Int64, and Parse then throws OverflowException.
                    arrayDataAsHex = Regex.Replace(arrayDataAsHex, "[^0-9A-F]", String.Empty, RegexOptions.IgnoreCase);
                    number = Int64.Parse(arrayDataAsHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }

                return number;
            }
        }

        /// <summary>
        /// Creates the collections that Import appends to; the scalar properties stay unset until
        /// an import.
        /// </summary>
        public X509CertificateRevocationList()
        {
            this.RevocationEntries = new List<X509CertificateRevocationEntry>();
            this.Extensions = new X509ExtensionCollection();
        }

        /// <summary>
        /// Any exception from Import, such as a Win32Exception for a file CryptoAPI cannot read as
        /// a binary CRL, propagates out of the constructor.
        /// </summary>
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
        
        /// <summary>
        /// Entries and extensions are appended while the other properties are overwritten.
        /// Importing twice into one instance therefore keeps the first list's entries and
        /// extensions as well.
        /// </summary>
        public void Import(String fileName)
        {
            fileName.ArgumentNotNullOrEmpty("fileName");

            IntPtr hCrl = IntPtr.Zero;
            IntPtr fileNamePtr = IntPtr.Zero;

            try
            {
                // CryptQueryObject takes the path as a pointer, so the path is copied to unmanaged
                // UTF-16 memory, which the finally block frees.
                fileNamePtr = Marshal.StringToHGlobalUni(fileName);

                // Open the file so that the functions below can read its content
                bool fPassed = NativeMethods.CryptQueryObject(
                    NativeMethods.CERT_QUERY_OBJECT_FILE, 
                    fileNamePtr,
                    NativeMethods.CERT_QUERY_CONTENT_FLAG_CRL,
                    NativeMethods.CERT_QUERY_FORMAT_FLAG_BINARY,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref hCrl);

                // A failed query throws Win32Exception with the last Win32 error code, and the
                // finally block still releases whatever was allocated.
                if (!fPassed)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // CRL_INFO is reached through the context's pCrlInfo pointer, and its arrays and
                // blobs point into native memory that belongs to hCrl.
                NativeMethods.CRL_CONTEXT crlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(hCrl, typeof(NativeMethods.CRL_CONTEXT));
                NativeMethods.CRL_INFO crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(crlContext.pCrlInfo, typeof(NativeMethods.CRL_INFO));

                // Must run before CertFreeCRLContext in finally, because the copy reads through
                // pointers owned by the context; afterwards the object keeps only its own copies.
                this.GetX509CertRevocationListFromCrlInfo(crlInfo);
            }
            finally
            {
                if (!hCrl.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(hCrl);
                }

                if (fileNamePtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(fileNamePtr);
                }
            }
        }
        
        public void Import(Byte[] rawData)
        {
            rawData.ArgumentNotNull("rawData");

            // Default handles are unallocated, so the IsAllocated checks in finally skip any Alloc
            // that was never reached.
            GCHandle rawPtr = new GCHandle();
            GCHandle pinningHandle = new GCHandle();
            IntPtr hCrl = IntPtr.Zero;

            try
            {
                // Pin down the raw data
                rawPtr = GCHandle.Alloc(rawData, GCHandleType.Pinned);
                // Because of the native calls the CRYPTOAPI_BLOB structure needs to be pinned as well since we need a pointer to it.
                pinningHandle = GCHandle.Alloc(new NativeMethods.CRYPTOAPI_BLOB { cbData = rawData.Length, pbData = rawPtr.AddrOfPinnedObject() }, GCHandleType.Pinned);

                // Query the blob so that the functions below can read its content
                bool fPassed = NativeMethods.CryptQueryObject(
                    NativeMethods.CERT_QUERY_OBJECT_BLOB,
                    pinningHandle.AddrOfPinnedObject(),
                    NativeMethods.CERT_QUERY_CONTENT_FLAG_CRL,
                    NativeMethods.CERT_QUERY_FORMAT_FLAG_BINARY,
                    0,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    ref hCrl);

                if (!fPassed)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                NativeMethods.CRL_CONTEXT crlContext = (NativeMethods.CRL_CONTEXT)Marshal.PtrToStructure(hCrl, typeof(NativeMethods.CRL_CONTEXT));
                NativeMethods.CRL_INFO crlInfo = (NativeMethods.CRL_INFO)Marshal.PtrToStructure(crlContext.pCrlInfo, typeof(NativeMethods.CRL_INFO));

                // As in the file overload, data is copied out before the pins are released and the
                // context is freed.
                this.GetX509CertRevocationListFromCrlInfo(crlInfo);
            }
            finally
            {
                if (rawPtr.IsAllocated)
                {
                    rawPtr.Free();
                }

                if (pinningHandle.IsAllocated)
                {
                    pinningHandle.Free();
                }

                if (!hCrl.Equals(IntPtr.Zero))
                {
                    NativeMethods.CertFreeCRLContext(hCrl);
                }
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive string equality, so a match needs the entry serial in the
        /// same uppercase hex form and byte order as X509Certificate2.SerialNumber. A null
        /// certificate gives false.
        /// </summary>
        public Boolean ContainsCertificate(X509Certificate2 certToCheck)
        {
            if (certToCheck == null)
            {
                return false;
            }

            return this.RevocationEntries.FirstOrDefault(e => e.SerialNumber == certToCheck.SerialNumber) != null ? true : false;
        }

        public Boolean HasDeltaCertificateRevocationList
        {
            get
            {
                return (this.FindDeltaCrlExtension() != null);
            }
        }

        public Uri DeltaCertificateRevocationListUri
        {
            get
            {
                X509Extension deltaCrlExtension = this.FindDeltaCrlExtension();
                if (deltaCrlExtension == null)
                {
                    return null;
                }

                // Reads the extension's formatted text through the
                // GetCertificateRevocationListUris extension method. Returns the first URI
                // starting with "http", or null when none is listed.
                return deltaCrlExtension.GetCertificateRevocationListUris().FirstOrDefault();
            }
        }

        /// <summary>
        /// Needs an imported list, because IssuerName and SignatureAlgorithm are dereferenced
        /// without checks. CRL Number and Authority Key Id appear only when their extensions exist;
        /// then every extension follows with friendly name, OID and multi-line Format text.
        /// </summary>
        public override string ToString()
        {
            String outputString = String.Empty;
            outputString += X509CertificateRevocationList.GetFieldDisplayString("Version", this.Version);
            outputString += X509CertificateRevocationList.GetFieldDisplayString("Issuer", this.IssuerName.Format(false));
            outputString += X509CertificateRevocationList.GetFieldDisplayString("This Update", this.ThisUpdate);
            outputString += X509CertificateRevocationList.GetFieldDisplayString("Next Update", this.NextUpdate);
            outputString += X509CertificateRevocationList.GetFieldDisplayString("Signature Algorithm", String.Format(CultureInfo.InvariantCulture, "{0}({1})", this.SignatureAlgorithm.FriendlyName, this.SignatureAlgorithm.Value));
            outputString += X509CertificateRevocationList.GetFieldDisplayString("Number Of Entries", this.RevocationEntries.Count);

            if (this.FindCrlNumberExtension() != null)
            {
                outputString += X509CertificateRevocationList.GetFieldDisplayString("CRL Number", this.Number);
            }

            if (this.FindAuthorityKeyIdExtension() != null)
            {
                outputString += X509CertificateRevocationList.GetFieldDisplayString("Authority Key Id", this.AuthorityKeyId);
            }

            if (this.Extensions.Count > 0)
            {
                outputString += "[Extensions]" + Environment.NewLine;

                X509ExtensionEnumerator extEnumerator = this.Extensions.GetEnumerator();
                while (extEnumerator.MoveNext())
                {
                    X509Extension currExtension = extEnumerator.Current;
                    outputString += String.Format(CultureInfo.InvariantCulture, "* {0}({1}):{2}", currExtension.Oid.FriendlyName, currExtension.Oid.Value, Environment.NewLine);
                    outputString += String.Format(CultureInfo.InvariantCulture, "  {0}{1}", currExtension.Format(true), Environment.NewLine);
                }
            }

            return outputString;
        }

        private static string GetFieldDisplayString(string fieldTitle, object fieldValue)
        {
            // Each section is the title in brackets, the value on its own line indented by two
            // spaces, then a blank line: ("Issuer", "CN=X") gives "[Issuer]", "  CN=X" and an
            // empty line.
            return String.Format(CultureInfo.InvariantCulture, "[{0}]{2}  {1}{2}{2}", fieldTitle, fieldValue, Environment.NewLine);
        }

        /// <summary>
        /// Combines the header fields, each entry's serial number and each extension's friendly
        /// name with XOR. Because XOR is order-independent, reordering entries or extensions gives
        /// the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = this.Version.GetHashCode()
                          ^ this.IssuerName.Name.GetHashCode()
                          ^ this.ThisUpdate.GetHashCode()
                          ^ this.NextUpdate.GetHashCode()
                          ^ this.SignatureAlgorithm.Value.GetHashCode();

            foreach (X509CertificateRevocationEntry revocationEntry in this.RevocationEntries)
            {
                int revocationEntryHash = revocationEntry.SerialNumber.GetHashCode();
                hashCode = hashCode ^ revocationEntryHash;
            }

            X509ExtensionEnumerator extEnumerator = this.Extensions.GetEnumerator();
            while (extEnumerator.MoveNext())
            {
                int extensionHash = extEnumerator.Current.Oid.FriendlyName.GetHashCode();
                hashCode = hashCode ^ extensionHash;
            }

            return hashCode;
        }

        /// <summary>
        /// Only the exact type can be equal, so subclasses never are. The comparison covers header
        /// fields, Number, AuthorityKeyId and the counts of extensions and entries, but not the
        /// entries themselves. Both sides must be imported, since IssuerName and SignatureAlgorithm
        /// are dereferenced.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            else if (obj.GetType() != typeof(X509CertificateRevocationList))
            {
                return false;
            }

            X509CertificateRevocationList testCertRevList = (X509CertificateRevocationList)obj;
            if (this.Version.Equals(testCertRevList.Version)
            && this.IssuerName.Name.Equals(testCertRevList.IssuerName.Name)
            && this.ThisUpdate.Equals(testCertRevList.ThisUpdate)
            && this.NextUpdate.Equals(testCertRevList.NextUpdate)
            && this.SignatureAlgorithm.Value.Equals(testCertRevList.SignatureAlgorithm.Value)
            && this.Extensions.Count == testCertRevList.Extensions.Count
            && this.RevocationEntries.Count == testCertRevList.RevocationEntries.Count
            && this.Number == testCertRevList.Number
            && this.AuthorityKeyId == testCertRevList.AuthorityKeyId)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies every field out of the native structure. The issuer blob goes into a managed byte
        /// array first, so the distinguished name does not point at native memory.
        /// </summary>
        private void GetX509CertRevocationListFromCrlInfo(NativeMethods.CRL_INFO crlInfo)
        {
            this.Version = crlInfo.dwVersion;
            this.ThisUpdate = X509CertificateRevocationList.GetDateTimeFromFiletime(crlInfo.ThisUpdate);
            this.NextUpdate = X509CertificateRevocationList.GetDateTimeFromFiletime(crlInfo.NextUpdate);

            this.SignatureAlgorithm = new Oid(crlInfo.SignatureAlgorithm.pszObjId);

            byte[] issuerBytes = new byte[crlInfo.Issuer.cbData];
            Marshal.Copy(crlInfo.Issuer.pbData, issuerBytes, 0, crlInfo.Issuer.cbData);
            this.IssuerName = new X500DistinguishedName(issuerBytes);

            IntPtr currEntryPtr = crlInfo.rgCRLEntry;
            // rgCRLEntry is a native array of cCRLEntry structures, walked by advancing the
            // pointer by Marshal.SizeOf(CRL_ENTRY) each step. With zero entries the loop is
            // skipped.
            for (int i = 0; i < crlInfo.cCRLEntry; ++i)
            {
                NativeMethods.CRL_ENTRY currEntry = (NativeMethods.CRL_ENTRY)Marshal.PtrToStructure(currEntryPtr, typeof(NativeMethods.CRL_ENTRY));
                this.RevocationEntries.Add(new X509CertificateRevocationEntry() { SerialNumber = X509CertificateRevocationList.GetCertSerialNumberFromEntry(currEntry), ReasonCode = X509CertificateRevocationList.GetReasonCodeFromEntry(currEntry), RevocationDate = X509CertificateRevocationList.GetDateTimeFromFiletime(currEntry.RevocationDate) });
                currEntryPtr = (IntPtr)(currEntryPtr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CRL_ENTRY)));
            }

            IntPtr currExtensionPtr = crlInfo.rgExtension;
            for (int i = 0; i < crlInfo.cExtension; ++i)
            {
                Extensions.Add(X509CertificateRevocationList.GetX509ExtensionFromNativePointer(currExtensionPtr));
                // Extensions are walked the same way, with the stride of CERT_EXTENSION.
                currExtensionPtr = (IntPtr)(currExtensionPtr.ToInt64() + Marshal.SizeOf(typeof(NativeMethods.CERT_EXTENSION)));
            }
        }

        /// <summary>
        /// Copies the value bytes into a managed array so the returned X509Extension stays valid
        /// after the native context is freed.
        /// </summary>
        private static X509Extension GetX509ExtensionFromNativePointer(IntPtr nativeExtensionPtr)
        {
            NativeMethods.CERT_EXTENSION nativeExt = (NativeMethods.CERT_EXTENSION)Marshal.PtrToStructure(nativeExtensionPtr, typeof(NativeMethods.CERT_EXTENSION));

            byte[] extensionBytes = new byte[nativeExt.Value.cbData];
            Marshal.Copy(nativeExt.Value.pbData, extensionBytes, 0, extensionBytes.Length);

            return new X509Extension(nativeExt.pszObjId, extensionBytes, nativeExt.fCritical);
        }

        private static string GetCertSerialNumberFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            String serial = String.Empty;

            IntPtr currSerialBytePtr = currEntry.SerialNumber.pbData;
            for (int i = 0; i < currEntry.SerialNumber.cbData; ++i)
            {
                // Each byte is prepended, so the bytes come out in reverse order: native 0x0A,
                // 0x01 give "0A", then "010A". PadLeft keeps bytes below 0x10 two characters wide,
                // and a serial with no bytes gives an empty string.
                serial = (Marshal.ReadByte(currSerialBytePtr)).ToString("X", CultureInfo.InvariantCulture).PadLeft(2, '0') + serial;
                currSerialBytePtr = (IntPtr)(currSerialBytePtr.ToInt64() + Marshal.SizeOf(typeof(Byte)));
            }

            return serial;
        }

        private static string GetReasonCodeFromEntry(NativeMethods.CRL_ENTRY currEntry)
        {
            String reasonCode = String.Empty;

            // Searches only this entry's own extensions. An entry without a reason code keeps the
            // empty string.
            IntPtr reasonCodeExtPtr = NativeMethods.CertFindExtension(NativeMethods.szOID_CRL_REASON_CODE, currEntry.cExtension, currEntry.rgExtension);
            if (!reasonCodeExtPtr.Equals(IntPtr.Zero))
            {
                X509Extension reasonCodeExt = X509CertificateRevocationList.GetX509ExtensionFromNativePointer(reasonCodeExtPtr);
                if (reasonCodeExt != null)
                {
                    // Format(false) gives the single-line text form of the extension, not a
                    // numeric code.
                    reasonCode = reasonCodeExt.Format(false);
                }
            }

            return reasonCode;
        }

        private static DateTime GetDateTimeFromFiletime(NativeMethods.FILETIME fileTime)
        {
            // Widening to eight bytes fills the new bytes with zeros, so ToInt64 yields the high
            // dword as a non-negative value on a little-endian machine before the shift.
            Byte[] bytes = BitConverter.GetBytes(fileTime.dwHighDateTime);
            Array.Resize(ref bytes, 8); // We should be resizing 4 bytes to 8 bytes to get 64 bit version of the dwHighDatetime 

            // The low dword is cast to uint so a value with its top bit set is not sign-extended
            // over the high half. For example, high 1 and low 0 give 1 << 32 = 4294967296 FILETIME
            // units.
            DateTime dateTime = DateTime.FromFileTimeUtc(((BitConverter.ToInt64(bytes, 0) << 32) | (uint)fileTime.dwLowDateTime));
            return dateTime;
        }

        /// <summary>
        /// Each Find method returns the first extension whose OID value matches, or null. This one
        /// feeds HasDeltaCertificateRevocationList and DeltaCertificateRevocationListUri.
        /// </summary>
        private X509Extension FindDeltaCrlExtension()
        {
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.46").FirstOrDefault();
        }

        private X509Extension FindAuthorityKeyIdExtension()
        {
            // Matches on the OID value, which does not depend on the system's UI language.
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.35").FirstOrDefault();
        }

        /// <summary>
        /// Used by Number and by ToString, which checks it first so the -1 default is never
        /// printed.
        /// </summary>
        private X509Extension FindCrlNumberExtension()
        {
            return this.Extensions.OfType<X509Extension>().Where(ext => ext.Oid.Value == "2.5.29.20").FirstOrDefault();
        }
    }
}
