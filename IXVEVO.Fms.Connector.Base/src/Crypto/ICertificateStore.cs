/*
 * Checks whether a certificate, given as raw bytes, is already in a store.
 */
namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface ICertificateStore
    {
        bool CertificateExistsInStore(byte[] certificateContents);
    }
}
