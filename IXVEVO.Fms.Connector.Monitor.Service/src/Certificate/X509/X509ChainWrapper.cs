using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Connector.Monitor.Properties;

namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    /// <summary>
    /// Chains a connector certificate to the certificate authorities the Monitor carries as
    /// resources (HPJAManagementRootCA and the Dev root and intermediate). The certificate is
    /// valid when its chain ends in one of those roots with no other fault. Revocation is not
    /// checked. Reading the resources throws when the assembly carries none.
    /// </summary>
    internal class X509ChainWrapper : IX509Chain
    {
        private readonly IX509Certificate itsCertificate;

        public X509ChainWrapper(IX509Certificate certificate)
        {
            itsCertificate = certificate;
        }

        public bool IsValid()
        {
            var authorities = new[] { Resources.HPJAManagementRootCA, Resources.Dev_Root, Resources.Dev_Int }
                .Select(data => new X509Certificate2(data)).ToList();

            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                authorities.ForEach(authority => chain.ChainPolicy.ExtraStore.Add(authority));

                if (!chain.Build(new X509Certificate2(itsCertificate.ToRawData())))
                {
                    return false;
                }

                var root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                return authorities.Any(authority => authority.Thumbprint == root.Thumbprint);
            }
        }
    }
}
