/*
 * Thin wrappers over X509Chain that expose its build result, element list, status array and policy
 * verification flags. Each method rejects null arguments and otherwise returns the chain's own
 * value unchanged.
 */
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public class X509ChainOperationsCore : IX509ChainOperations
    {
        #region IX509ChainOperations Members

        public X509ChainElementCollection GetChainElements(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");
            return chain.ChainElements;
        }

        public X509ChainStatus[] GetChainStatus(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");
            return chain.ChainStatus;
        }

        /// <summary>
        /// Build fills the chain's elements and status, so call it before reading them.
        /// </summary>
        public bool Build(X509Chain chain, X509Certificate2 certificate)
        {
            Guard.ArgumentNotNull(chain, "chain");
            Guard.ArgumentNotNull(certificate, "certificate");

            return chain.Build(certificate);
        }

        public X509VerificationFlags GetVerificationFlags(X509Chain chain)
        {
            Guard.ArgumentNotNull(chain, "chain");

            return chain.ChainPolicy.VerificationFlags;
        }

        #endregion
    }
}
