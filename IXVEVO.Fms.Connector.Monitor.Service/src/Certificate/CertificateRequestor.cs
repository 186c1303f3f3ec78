/*
 * Builds a new certificate signing request, saves its key pair under the correlation id so
 * installation can later pair the issued certificate with its private key, and returns the request
 * as Base64 DER text.
 */
using System;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal class CertificateRequestor : ICertificateRequestor
    {
        private readonly ICertificateSigningRequestBuilder itsCsrBuilder;
        private readonly IKeyRepository itsKeyRepository;
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(CertificateRequestor));

        public CertificateRequestor(ICertificateSigningRequestBuilder csrBuilder, IKeyRepository keyRepository)
        {
            itsCsrBuilder = csrBuilder;
            itsKeyRepository = keyRepository;
        }

        public string RequestCertificate(Guid correlationId)
        {
            var csr = itsCsrBuilder.Build();

            var msg = "source=CertificateRequestor, request=RequestCertificate, correlationid=" + correlationId +
                      ", message=Failed to build CSR for certificate request to connector";
            if (csr == null)
            {
                Tracer.ErrorMsg(msg);
                // A null from the builder is traced and raised as CsrCreationException, so callers
                // never receive an empty request.
                throw new CsrCreationException(msg);
            }

            // The builder makes a fresh key on every Build, so this pair cannot be recreated later
            // and must be saved here.
            itsKeyRepository.SaveKeyPair(csr.KeyParameters, correlationId.ToString());
            Tracer.InfoMsg("source=CertificateRequestor, request=RequestCertificate, correlationid=" + correlationId +
                           ", message=A csr was generated.");

            return csr.ToString();
        }
    }
}
