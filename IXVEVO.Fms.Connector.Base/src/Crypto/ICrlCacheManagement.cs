/*
 * Keeps revocation-list bytes keyed by string, with add, lookup, existence check and clear.
 */
namespace IXVEVO.Fms.Connector.Base.Crypto
{
    public interface ICrlCacheManagement
    {
        void ClearCrlCache();

        bool CrlCacheContainsKey(string key);

        void AddCrlToCache(string key, byte[] crl);

        byte[] GetCrlFromCache(string key);
    }
}
