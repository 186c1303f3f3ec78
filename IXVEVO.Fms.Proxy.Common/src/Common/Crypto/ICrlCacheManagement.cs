namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Proxy;

    /// <summary>
    /// Maintains a local cache of certificate revocation lists, keyed by string.
    /// </summary>
    public interface ICrlCacheManagement
    {
        /// <summary>
        /// Removes every cached CRL, so the next lookup for any key finds nothing cached.
        /// </summary>
        void ClearCrlCache();

        bool CrlCacheContainsKey(string key);

        void AddCrlToCache(string key, byte[] crl);

        /// <summary>
        /// Returns the CRL bytes stored under the key by AddCrlToCache.
        /// </summary>
        byte[] GetCrlFromCache(string key);
    }
}
