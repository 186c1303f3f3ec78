using System.Collections.Generic;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
    /// <summary>
    /// Really dumb implementation of crl cache - the caching mechanism that we have in dotnet is WAY overkill
    /// For what we really need.
    /// </summary>
    public class ManualCrlCacheManager : ICrlCacheManagement
    {
        /// <summary>
        /// Keys use the default case-sensitive ordinal comparison. Entries never expire and remain
        /// until ClearCrlCache.
        /// </summary>
        private readonly Dictionary<string, byte[]> m_CrlCache = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every dictionary access goes through this lock, because Dictionary is not safe for
        /// concurrent writes.
        /// </summary>
        private readonly object m_LockObject = new object();
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ManualCrlCacheManager));

        /// <summary>
        /// Standard constructor
        /// </summary>
        public ManualCrlCacheManager()
        {
            
        }

        #region ICrlCacheManagement Members

        /// <summary>
        /// Clears the current CRL Cache
        /// </summary>
        public void ClearCrlCache()
        {
            // This must be synchronous
            lock (m_LockObject)
            {
                m_CrlCache.Clear();
            }
        }

        /// <summary>
        /// Checks to see if the key is presnet in the cache
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool CrlCacheContainsKey(string key)
        {
            Guard.ArgumentNotNull(key, "key");
            tracer.DebugMsg("key was " + key);
            // This must be synchronous
            lock (m_LockObject)
            {
                // The answer can be stale once the lock is released, so a later GetCrlFromCache
                // may still return null.
                return m_CrlCache.ContainsKey(key);
            }
        }

        /// <summary>
        /// Adds a crl uri to cache along with the contents of the post response
        /// </summary>
        /// <param name="key"></param>
        /// <param name="crl"></param>
        public void AddCrlToCache(string key, byte[] crl)
        {
            Guard.ArgumentNotNull(key, "key");
            Guard.ArgumentNotNull(crl, "crl");

            tracer.InfoMsg("Key was " + key);

            // This must be synchronous
            lock (m_LockObject)
            {
                // Inside the lock, the remove-then-add pair replaces an entry atomically, with the
                // same effect as indexer assignment.
                if (!m_CrlCache.ContainsKey(key))
                {
                    m_CrlCache.Add(key, crl);
                }
                else
                {
                    // Overwrite the existing key
                    m_CrlCache.Remove(key);
                    m_CrlCache.Add(key, crl);
                }
            }
        }

        /// <summary>
        /// Gets the cache associated with a key value, or null of the key doesn't exist
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public byte[] GetCrlFromCache(string key)
        {
            Guard.ArgumentNotNull(key, "key");

            tracer.InfoMsg("Key was " + key);
            byte[] crl;
            bool tryGetValueOutcome = false;

            // This must be synchronous
            lock (m_LockObject)
            {
                // Only the lookup is held under the lock; tracing happens outside it.
                tryGetValueOutcome = m_CrlCache.TryGetValue(key, out crl);
            }

            if (!tryGetValueOutcome)
            {
                tracer.InfoMsg("key was not found");
                // A null result always means a missing key, since AddCrlToCache rejects null
                // values.
                return null;
            }

            tracer.InfoMsg("key was found");
            return crl;
        }

        #endregion
    }
}
