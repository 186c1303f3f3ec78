/*
 * Installs a RemoteCertificateValidationCallback for ServicePointManager certificate checks.
 */
using System.Net.Security;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ISetupCertificateValidation
    {
        void SetupServicePointManager(RemoteCertificateValidationCallback callback);
    }
}
