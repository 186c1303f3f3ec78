namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Essentially a pass-through to the X509Chain class, allowing unit testing.  Please see that
    /// class for documentation.
    /// </summary>
    public interface IX509ChainOperations
    {
        /// <summary>
        /// Pass-through members that let chain building be replaced in tests.
        /// </summary>
        X509ChainElementCollection GetChainElements(X509Chain chain);

        X509ChainStatus[] GetChainStatus(X509Chain chain);

        bool Build(X509Chain chain, X509Certificate2 certificate);

        /// <summary>
        /// Returns the verification flags that the chain applies when it is built.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags", Justification = "That's what the framework calls it")]
        X509VerificationFlags GetVerificationFlags(X509Chain chain);
    }
}
