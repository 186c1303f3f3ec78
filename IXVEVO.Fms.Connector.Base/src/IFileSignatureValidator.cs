/*
 * Checks a file's digital signature by path and returns a CertificateValidationStatus.
 */
namespace IXVEVO.Fms.Connector.Base
{
    public interface IFileSignatureValidator
    {
        CertificateValidationStatus ValidateFileDigitalSignature(string pathAndFile);
    }
}
