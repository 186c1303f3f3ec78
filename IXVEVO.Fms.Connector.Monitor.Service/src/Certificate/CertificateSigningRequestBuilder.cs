/*
 * Assembles a CertificateSigningRequest from the resolved common name, a newly generated RSA key
 * pair and the resolved alternative names.
 */
namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal sealed class CertificateSigningRequestBuilder : ICertificateSigningRequestBuilder
    {
        private readonly IKeyProvider itsKeyProvider;
        private readonly ICommonNameResolver itsCommonNameResolver;
        private readonly ISubjectAlternativeNamesResolver itsSubjectAlternativeNamesResolver;

        public CertificateSigningRequestBuilder(IKeyProvider keyProvider, ICommonNameResolver commonNameResolver, ISubjectAlternativeNamesResolver subjectAlternativeNamesResolver)
        {
            itsKeyProvider = keyProvider;
            itsCommonNameResolver = commonNameResolver;
            itsSubjectAlternativeNamesResolver = subjectAlternativeNamesResolver;
        }

        public CertificateSigningRequest Build()
        {
            // Arguments are evaluated left to right. Every call generates a new key pair and
            // resolves the names again, so each build carries its own key.
            return new CertificateSigningRequest(
                itsCommonNameResolver.Resolve(), 
                itsKeyProvider.GenerateRsaKeyPair(),
                itsSubjectAlternativeNamesResolver.Resolve()
            );
        }
    }
}
