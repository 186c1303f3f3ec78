/*
 * Declares one setup step that takes a RemoteCertificateValidationCallback for the service point
 * manager.
 */
using System.Net.Security;

namespace IXVEVO.Fms.Proxy
{
    public interface ISetupCertificateValidation
    {
        void SetupServicePointManager(RemoteCertificateValidationCallback callback);
    }
}
