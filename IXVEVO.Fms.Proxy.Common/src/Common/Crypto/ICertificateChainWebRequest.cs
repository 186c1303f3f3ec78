namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using System;
    using System.Net;
    using  System.Diagnostics.CodeAnalysis;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Retrieves the content found at a URI, used when building certificate chains.
    /// </summary>
    public interface ICertificateChainWebRequest
    {
        /// <summary>
        /// Downloads the raw bytes at the URI through the given proxy, for example an issuer
        /// certificate or a CRL.
        /// </summary>
        byte[] GetUriTargetContent(Uri uriTarget, IWebProxy proxy);
    }
}
