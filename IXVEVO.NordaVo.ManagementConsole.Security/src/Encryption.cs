/*
 * Wraps Windows DPAPI so strings can be protected and recovered on the same machine, with optional
 * per-instance entropy. The constructor turns the entropy string into a 64-byte SHA-512 digest;
 * Protect and Unprotect pass that digest and the machine scope to ProtectedData and convert
 * through UTF-8 and Base64.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.Security
{
    public sealed class Encryption
    {
        /// <summary>
        /// Machine scope lets any account on this computer unprotect the data, but not another
        /// computer.
        /// </summary>
        static DataProtectionScope scope = DataProtectionScope.LocalMachine;
        readonly byte[] entropy;
        
        public Encryption(string entropy)
        {
            // A null or empty entropy leaves the field null, so data is protected with no extra
            // entropy.
            if (!string.IsNullOrEmpty(entropy))
            {
                byte[] entropyArray = Encoding.UTF8.GetBytes(entropy);
                this.entropy = new byte[entropyArray.Length];
                entropyArray.CopyTo(this.entropy, 0);
                this.entropy = GetHash(this.entropy);
            }
        }

        public string Protect(string data)
        {
            string encryptedString = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    // Failures are logged and swallowed, so an empty result means null or empty
                    // input or an error.
                    encryptedString = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, scope));
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVo.MC.Security::Common:Protect() exception occurred :" + ex.Message);
            }
            return encryptedString;
        }

        public string Unprotect(string protectedData)
        {
            string decryptedData = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(protectedData))
                {
                    decryptedData = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedData), entropy, scope));
                }
            }
            catch (CryptographicException ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVo.MC.Security::Common:Unprotect() exception occurred :" + ex.Message);
            }
            return decryptedData;
        }

        private static byte[] GetHash(byte[] data)
        {
            try
            {
                using (SHA512 shaM = SHA512.Create())
                {
                    byte[] hash = shaM.ComputeHash(data);
                    return hash;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
