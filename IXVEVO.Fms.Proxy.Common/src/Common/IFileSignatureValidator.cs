/*
 * Checks a file's digital signature by path and returns a CertificateValidationStatus, where
 * ValidCertificate means success.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public interface IFileSignatureValidator
    {
        CertificateValidationStatus ValidateFileDigitalSignature(string pathAndFile);
    }
}
