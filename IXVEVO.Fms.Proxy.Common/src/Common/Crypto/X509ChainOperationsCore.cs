/*
 * Guarded pass-throughs over X509Chain behind IX509ChainOperations, so chain building, element and
 * status reads, and policy flags can be substituted in other code.
 */
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    public class X509ChainOperationsCore : IX509ChainOperations
    {
        public X509ChainElementCollection GetChainElements(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");
            var result = chain.ChainElements;
            return result;
        }

        public X509ChainStatus[] GetChainStatus(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");
            var result = chain.ChainStatus;
            return result;
        }

        public bool Build(X509Chain chain, X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(chain, "chain");
            Guard.ArgumentNotNull(certificate, "certificate");
            // Returns false when the chain does not validate under the chain's policy; ChainStatus
            // and ChainElements describe the result only after Build has run.
            var result = chain.Build(certificate);
            return result;
        }

        public X509VerificationFlags GetVerificationFlags(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");
            return chain.ChainPolicy.VerificationFlags;
        }
    }
}
