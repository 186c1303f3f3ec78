/*
 * Installs an issued certificate into the local machine personal store together with the private
 * key saved when it was requested, and removes such certificates again. TryInstall looks up the
 * stored key by the certificate's public key and the correlation id, then hands the certificate
 * and key to the certificate store. A failure at either step is traced and returns false.
 */
using System;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class CertificateInstaller : ICertificateInstaller
    {
        private readonly ICertificateStore itsCertificateStore;
        private readonly IKeyRepository itsKeyRepository;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CertificateInstaller));

        public CertificateInstaller(ICertificateStore certificateStore, IKeyRepository keyRepository)
        {
            itsCertificateStore = certificateStore;
            itsKeyRepository = keyRepository;
        }

        /// <summary>
        /// The correlation id must be the one used when the request was made, because the key pair
        /// was saved under that id.
        /// </summary>
        public bool TryInstall(IX509Certificate certificate, Guid correlationId)
        {
            var keyParameters = GetKeyParams(certificate, correlationId);

            if (keyParameters == null)
            {
                Tracer.ErrorMsg("source=CertificateInstaller, request=TryInstall, correlationid=" + correlationId +
                                ", message=Failed to retrieve certificate information required for successful installation.");
                return false;
            }

            var certificateInstalledIntoThePersonalStore = itsCertificateStore.InstallCertificateInLocalMachinePersonalStore(certificate, keyParameters);
            if (!certificateInstalledIntoThePersonalStore)
            {
                Tracer.ErrorMsg("source=CertificateInstaller, request=TryInstall, correlationid=" + correlationId +
                                ", message=Failed to install certificate into the local machine store.");
                return false;
            }

            return true;
        }

        public bool Uninstall(Guid correlationId)
        {
            var result = true;

            // Finding nothing counts as success; if several certificates match, the store's delete
            // removes only the first one it finds.
            if (itsCertificateStore.FindCertificateInLocalMachinePersonalStore(MatchHpSignedPersonalCertificate) != null)
            {
                result = itsCertificateStore.DeleteCertificateFromLocalMachinePersonalStore(MatchHpSignedPersonalCertificate);
            }

            return result;
        }

        private string GetKeyParams(IX509Certificate certificate, Guid correlationId)
        {
            // Only the public parameters are exported; with the id they select the stored pair,
            // whose text form the store later imports.
            var publicKey = new System.Security.Cryptography.X509Certificates.X509Certificate2(certificate.ToRawData()).PublicKey;
            return itsKeyRepository.ReadKeyPair(((System.Security.Cryptography.RSA)publicKey.Key).ExportParameters(false), correlationId.ToString());
        }


        private static bool MatchHpSignedPersonalCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            // Substring test, so any subject that contains these organization fields matches,
            // whatever its CN.
            return certificate.Subject.Contains("OU=IXVEVO Jetadvantage Management Connector, O=IXVEVO Inc., C=US");
        }
    }
}
