/*
 * Installs a caller-supplied certificate validation callback and the allowed TLS versions on
 * ServicePointManager. Both settings are process-wide and apply to connections made afterwards
 * through that stack.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base

{
    public class SetupCertificateValidation : ISetupCertificateValidation
    {
        public void SetupServicePointManager(RemoteCertificateValidationCallback callback)
        {
            ServicePointManager.ServerCertificateValidationCallback = callback;
            // Enables TLS 1.0, 1.1 and 1.2 together, replacing whatever protocol set was
            // configured before.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
