/*
 * Declares X509 chain checks: a length check against extra-store certificates, fetching a chain
 * through an IWebProxy, validating a built X509Chain, and validating again with extra-store
 * certificates.
 */
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface ICertificateChainValidation
    {
        bool ValidateCertificateChainLength(X509Certificate2 certificate, IEnumerable<X509Certificate2> extraStoreCertificates);

        IEnumerable<X509Certificate2> AcquireCertificateChain(X509Certificate2 certificate, IWebProxy proxy);

        bool ValidateCertificateChain(X509Chain chain, IWebProxy proxy);

        ExtraStoreChainValidationResult ValidateCertificateUsingExtraStore(X509Certificate2 certificateToValidate, X509Chain originalCertificateChain, IEnumerable<X509Certificate2> extraStoreCertificates);

        /// <summary>
        /// Takes only the built chain, so the decision rests on that chain's own state and uses no
        /// proxy or extra certificates.
        /// </summary>
        bool IsPossiblyCorrectableChainError(X509Chain chain);
    }
}
