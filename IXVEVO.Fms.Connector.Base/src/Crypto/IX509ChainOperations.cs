/*
 * Exposes X509Chain's elements, status array, Build call and verification flags through an
 * interface, with one method per member.
 */
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface IX509ChainOperations
    {
        X509ChainElementCollection GetChainElements(X509Chain chain);

        X509ChainStatus[] GetChainStatus(X509Chain chain);

        bool Build(X509Chain chain, X509Certificate2 certificate);

        X509VerificationFlags GetVerificationFlags(X509Chain chain);
    }
}
