namespace IXVEVO.Fms.Connector.Base
{
    using System;

    /// <summary>
    /// The Proxy line's part of the crypt32 methods that 020 holds: the typed flags its CRL reader passes.
    /// </summary>
    internal static partial class NativeMethods
    {
        /// <summary>
        /// Typed names for the CERT_QUERY constants held in the other part of this partial class.
        /// </summary>
        public enum ObjectType
        {
            FileName = CERT_QUERY_OBJECT_FILE,
            Blob = CERT_QUERY_OBJECT_BLOB
        }

        public enum ContentType
        {
            Crl = CERT_QUERY_CONTENT_FLAG_CRL
        }

        public enum FormatType
        {
            Binary = CERT_QUERY_FORMAT_FLAG_BINARY
        }

        /// <summary>
        /// Casts each enum back to int and passes every other argument through unchanged.
        /// </summary>
        public static bool CryptQueryObject(ObjectType objectType, IntPtr pvObject, ContentType contentType, FormatType formatType, int dwFlags, IntPtr pdwMsgAndCertEncodingType, IntPtr pdwContentType, IntPtr pdwFormatType, IntPtr phCertStore, IntPtr phMsg, ref IntPtr ppvContext)
        {
            return CryptQueryObject((int)objectType, pvObject, (int)contentType, (int)formatType, dwFlags, pdwMsgAndCertEncodingType, pdwContentType, pdwFormatType, phCertStore, phMsg, ref ppvContext);
        }
    }
}
