/*
 * Keeps downloaded certificate revocation lists in memory as raw bytes keyed by string, with one
 * lock around each dictionary access so callers on different threads can share it. Entries stay
 * until they are replaced by a later add or removed by ClearCrlCache; nothing expires on its own.
 * GetCrlFromCache returns null for an unknown key.
 */
#region Using Directives

using System.Collections.Generic;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

#endregion

namespace IXVEVO.Fms.Proxy.Common.Crypto
{
    public class ManualCrlCacheManager : ICrlCacheManagement
    {
        // Instrumentation ----------------------------------
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ManualCrlCacheManager));
        
        /// <summary>
        /// Keys use the default string comparer, which is ordinal and case-sensitive; the byte
        /// arrays are stored and returned as the same objects, not copies.
        /// </summary>
        private Dictionary<string, byte[]> m_CrlCache = new Dictionary<string, byte[]>();

        private object m_LockObject = new object();  // the object for which exclusive lock is required to update the dictionary

        public ManualCrlCacheManager()
        {
        }

        public void ClearCrlCache()
        {
            lock (m_LockObject)
            {
                m_CrlCache.Clear();
            }
        }

        public bool CrlCacheContainsKey(string key)
        {
            Guard.ArgumentNotNull(key, "key");
            tracer.DebugMsg("key was " + key);
            
            bool result;
            lock (m_LockObject)
            {
                result = m_CrlCache.ContainsKey(key);    
            }

            return result;
        }

        public void AddCrlToCache(string key, byte[] crl)
        {
            Guard.ArgumentNotNull(key, "key");
            Guard.ArgumentNotNull(crl, "crl");
            tracer.InfoMsg("Key was " + key);
            lock (m_LockObject)
            {
                // A duplicate key replaces the stored bytes, so the most recently added CRL wins.
                if (!m_CrlCache.ContainsKey(key))
                {
                    m_CrlCache.Add(key, crl);
                }
                else
                {
                    m_CrlCache.Remove(key);
                    m_CrlCache.Add(key, crl);
                }
            }
        }

        public byte[] GetCrlFromCache(string key)
        {
            Guard.ArgumentNotNull(key, "key");
            tracer.InfoMsg("Key was " + key);
            byte[] crl;
            bool containsKey;
            lock (m_LockObject)
            {
                // Only the lookup is inside the lock; logging happens after the lock is released.
                containsKey = m_CrlCache.TryGetValue(key, out crl);    
            }
            
            if (!containsKey)
            {
                tracer.InfoMsg("key was not found");
                return null;
            }
            tracer.InfoMsg("key was found");
            return crl;
        }
    }
}
