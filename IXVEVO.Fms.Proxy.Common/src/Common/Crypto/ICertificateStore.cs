namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    /// <summary>
    /// Checks the local certificate store for a certificate given as raw bytes.
    /// </summary>
    public interface ICertificateStore
    {
        /// <summary>
        /// Looks at the certificate store to see if the certificate is in the store.  
        /// </summary>
        bool CertificateExistsInStore(byte[] certificateContents);
    }
}
