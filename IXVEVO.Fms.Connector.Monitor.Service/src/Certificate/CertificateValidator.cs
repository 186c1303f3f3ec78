/*
 * Decides whether a certificate is usable: it must exist, lie within its validity period and have
 * a chain that the chain factory reports as valid. The installed certificate must also carry a
 * private key. It is found in the local machine personal store by an exact subject string built
 * from the common name, which is resolved once when the validator is constructed. The same lookup
 * supplies the thumbprint, or an empty string when nothing is installed.
 */
using System;
using System.Globalization;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class CertificateValidator : ICertificateValidator
    {
        private const string JamcSubjectFormat = "CN={0}, OU=IXVEVO Jetadvantage Management Connector, O=IXVEVO Inc., C=US";
        private readonly IX509CertificateFactory itsCertificateFactory;
        private readonly ICertificateStore itsCertificateStore;
        private readonly IX509ChainFactory itsChainFactory;
        private readonly string itsCommonName;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CertificateValidator));

        public CertificateValidator(IX509CertificateFactory certificateFactory, ICertificateStore certificateStore,
            IX509ChainFactory chainFactory, ICommonNameResolver commonNameResolver)
        {
            itsCertificateFactory = certificateFactory;
            itsCertificateStore = certificateStore;
            itsChainFactory = chainFactory;
            // Resolved once here, so a later change to the common name is not seen by this
            // instance.
            itsCommonName = commonNameResolver.Resolve();
        }

        public string RetrieveInstalledCertificateThumbprint()
        {
            var installedCertificate = GetInstalledJamcCertificate();

            if (installedCertificate == null)
            {
                return TraceThumbprintResult(string.Empty);
            }

            return TraceThumbprintResult(installedCertificate.Thumbprint);
        }

        public CertificateState ValidateInstalledCertificate(Guid correlationId)
        {
            var result = GetInstalledJamcCertificate();

            if (result == null)
            {
                return CertificateState.DoesNotExist;
            }
            // An installed certificate without its private key is Invalid even if its dates and
            // chain pass; certificates given as PEM to ValidateCertificate skip this check.
            if (!result.HasPrivateKey)
            {
                return CertificateState.Invalid;
            }

            return Validate(result);
        }

        public CertificateState ValidateCertificate(Guid correlationId, string pemCertificate)
        {
            try
            {
                // Any exception while parsing the PEM text or while checking it is traced and
                // yields Invalid instead of propagating.
                return Validate(itsCertificateFactory.CreateFromPem(pemCertificate));
            }
            catch (Exception e)
            {
                Tracer.ErrorMsg("source=CertficateValidator, request=ValidateCertificate, correlationId=" +
                                correlationId + ", message=The passed PEM certificate argument is not a certificate, error=" + e.Message);
            }

            return CertificateState.Invalid;
        }

        private IX509Certificate GetInstalledJamcCertificate()
        {
            return itsCertificateStore.FindCertificateInLocalMachinePersonalStore(cert =>
            {
                // Exact, case-sensitive string equality, so the subject must match the formatted
                // string in order and spacing, not merely contain its parts.
                return cert.SubjectName.Name != null &&
                                cert.SubjectName.Name.Equals(
                                    string.Format(CultureInfo.InvariantCulture, JamcSubjectFormat, itsCommonName));
            });
        }

        private static string TraceThumbprintResult(string result)
        {
            var msg = "source=CertficateValidator, request=TraceThumbprintResult, message=" + (string.IsNullOrEmpty(result) ? 
                "A certficate is not installed.  Returning an empty thumbprint." : 
                "Retrieved the thumbprint of the installed certificate.");

            Tracer.InfoMsg(msg);

            return result;
        }

        private CertificateState Validate(IX509Certificate certificate)
        {
            // Short-circuit order: the chain is built only when the certificate is within its
            // dates.
            if (!IsActive(certificate) || !HasValidChain(certificate))
            {
                return CertificateState.Invalid;
            }
            return CertificateState.Valid;
        }

        private static bool IsActive(IX509Certificate certificate)
        {
            var utcNow = DateTime.UtcNow;

            // Both ends are inclusive after conversion to UTC, so a certificate whose NotAfter
            // equals the current UTC instant still counts as active.
            return utcNow <= certificate.NotAfter.ToUniversalTime() && utcNow >= certificate.NotBefore.ToUniversalTime();
        }

        private bool HasValidChain(IX509Certificate certificate)
        {
            var chain = itsChainFactory.Create(certificate);
            return chain.IsValid();
        }
    }
}
