using System;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// The API key the cloud issues for the connector's local API. Only its hash, salted with the
    /// connector GUID, is stored; a presented key is checked against that hash.
    /// </summary>
    public class ProxyApiKey
    {
        private readonly string key;

        public ProxyApiKey(string key)
        {
            Guard.ArgumentNotNullOrEmpty(key, "key");
            this.key = key;
        }

        public string ToHashedString(Guid salt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt.ToString("D") + ":" + key)));
            }
        }

        public bool MatchesHashedKey(string hashedKey, Guid salt)
        {
            return !string.IsNullOrEmpty(hashedKey) && string.Equals(hashedKey, ToHashedString(salt), StringComparison.Ordinal);
        }
    }
}
