using System;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// Protects strings with the machine's data protection (DPAPI, LocalMachine scope), salted
    /// with the SHA-512 hash of the given entropy. Results are Base64 text; an empty or
    /// unreadable value gives an empty string.
    /// </summary>
    public sealed class Encryption
    {
        /// <summary>
        /// Data protected under LocalMachine scope can be unprotected by any account on this
        /// machine, but not on another machine.
        /// </summary>
        private const DataProtectionScope Scope = DataProtectionScope.LocalMachine;
        private readonly byte[] entropy;

        public Encryption(string entropy)
        {
            // A null or empty entropy leaves the field null, so nothing extra is mixed in. Values
            // protected that way can only be read by an instance built the same way.
            if (!string.IsNullOrEmpty(entropy))
            {
                using (SHA512 sha = SHA512.Create())
                {
                    // Hashing gives a fixed 64-byte entropy whatever the length of the input.
                    this.entropy = sha.ComputeHash(Encoding.UTF8.GetBytes(entropy));
                }
            }
        }

        /// <summary>
        /// Returns 32 new random bytes each call; this class does not use them itself.
        /// </summary>
        public static byte[] GenerateRandomEntropy()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return bytes;
        }

        public string Protect(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, Scope));
        }

        public string Unprotect(string protectedData)
        {
            if (string.IsNullOrEmpty(protectedData))
            {
                return string.Empty;
            }

            // Wrong entropy or another machine raises CryptographicException, and text that is not
            // Base64 raises FormatException. Both give an empty string, so a failure looks the
            // same as an empty value.
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedData), entropy, Scope));
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}
