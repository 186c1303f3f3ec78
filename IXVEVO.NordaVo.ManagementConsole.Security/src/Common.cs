/*
 * Provides static string encryption, hashing and random-value helpers. The static constructor runs
 * once before first use, setting a shared 16-byte IV and a key from KeyGen, which hashes strings
 * read by reflection into 32 bytes. Encrypt and Decrypt route through EncryptData and DecryptData,
 * which use that key and IV with AES and convert to and from Base64. The hashing, checksum and
 * random methods need neither field and work on their arguments alone. Outside the static
 * constructor, errors reach the caller, most after being logged.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;
using IXVEVO.NordaVo.ManagementConsole.Security;

namespace IXVEVO.NordaVo.ManagementConsole.Security
{
    public static class Common
    {
        /// <summary>
        /// Shared IV, assigned once in the static constructor; encryption and decryption must use
        /// the same IV, so changing it makes earlier ciphertext unreadable.
        /// </summary>
        private static byte[] iv = null;
        /// <summary>
        /// AES key from KeyGen; stays null if derivation throws or finds nothing, and then
        /// EncryptData and DecryptData throw ArgumentNullException.
        /// </summary>
        private static byte[] key = null;
        /// <summary>
        /// 32 bytes is the AES-256 key size; half of it, 16, sizes the IV to the AES block.
        /// </summary>
        private const int KeyArrayLength = 32;
        private const int ENTROPYSIZE = 32;
        /// <summary>
        /// Length in bytes of the PBKDF2 output from GetHash(data, salt).
        /// </summary>
        private const int HASHBYTESIZE = 24;
        private const int PBKDF2ITERATIONS = 1000;

        static Common()
        {
            iv = new byte[KeyArrayLength / 2] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

            key = null;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:Common()");
                // KeyGen hashes the collected strings with SHA-256, so a non-null key is always 32
                // bytes; it returns null when no string was collected.
                key = KeyGen.KeyGenInstance.GetKey();
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::NordaVo.MC.Security::Common:Common()");


            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the type still initializes and the
                // failure surfaces later as a null-key error.
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "NordaVo.MC.Security::Common:Common() exception occurred :" + ex.Message);
            }
        }

        /// <summary>
        /// Encrypt text
        /// </summary>
        /// <param name="input">text to encrypt</param>
        /// <returns>encrypted text</returns>
        public static string Encrypt(string input)
        {
            string retValue = String.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:Encrypt()");
                // A 5-character ASCII input pads to one 16-byte block, which Base64 renders as 24
                // characters.
                retValue = Convert.ToBase64String(EncryptData(input));
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::NordaVo.MC.Security::Common:Encrypt()");

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// Decrypt text
        /// </summary>
        /// <param name="input">text to decrypt</param>
        /// <returns>decrypted text</returns>
        public static string Decrypt(string input)
        {
            string retValue = String.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:Decrypt()");
                // DecryptData does the Base64 decoding, so the input must be the exact string
                // Encrypt returned.
                retValue = DecryptData(input);
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:Decrypt()");

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return retValue;
        }

        /// <summary>
        /// returns SHA256 strings
        /// </summary>
        /// <param name="text">text string to be hashed</param>
        /// <returns>hashed string</returns>
        public static String GetHash(String text)
        {
            string retValue = string.Empty;
            try
            {
                SHA256 shaM = SHA256.Create();
                // A null text makes GetBytes throw; the catch logs and rethrows it.
                Byte[] hash = shaM.ComputeHash(Encoding.UTF8.GetBytes(text));
                // The 32-byte SHA-256 digest becomes 44 Base64 characters ending in one '=' pad.
                retValue = Convert.ToBase64String(hash);
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GetHash():Exception occurred while doing checksum of the file");
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// Returns a 512 long hash
        /// </summary>
        /// <param name="data">data to hash</param>
        /// <returns>hashed data</returns>
        public static string Hash(string data)
        {
            string retValue = string.Empty;
            try
            {
                using (SHA512 sha512 = SHA512.Create())
                {
                    // SHA-512 yields 64 bytes, so the result is 88 Base64 characters.
                    Byte[] hash = sha512.ComputeHash(Encoding.UTF8.GetBytes(data));
                    retValue = Convert.ToBase64String(hash);

                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GetHash():Exception occurred while doing checksum of the file");
                throw ex;
            }
            return retValue;
        }

        /// <summary>
        /// Generates a random encryption key
        /// </summary>
        /// <returns>encryption key</returns>
        public static byte[] GenerateRandomKey()
        {
            try
            {
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    // This local array shadows the static key field, so the key Encrypt uses is
                    // left unchanged.
                    byte[] key = new byte[KeyArrayLength];
                    rng.GetBytes(key);
                    return key;
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GenerateRandomKey():Exception occurred while generating random key : " + ex.Message);
                throw;
            }
            
        }
        
        /// <summary>
        /// Generates random entropy string
        /// </summary>
        /// <returns>entropy string</returns>
        public static string GenerateRandomEntropy()
        {
            try
            {
                RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider();
                // 32 random bytes give a 44-character Base64 string.
                byte[] inputSalt = new byte[KeyArrayLength];
                rand.GetBytes(inputSalt);
                return Convert.ToBase64String(inputSalt);
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GenerateRandomEntropy():Exception occurred while generating random entropy : " + ex.Message);
                throw ex;
            }
            
        }

        /// <summary>
        /// Generates a hash based on a salt and data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="salt"></param>
        /// <returns></returns>
        public static byte[] GetHash(String data, Byte[] salt)
        {
            try
            {
                // Rfc2898DeriveBytes implements PBKDF2 with HMAC-SHA1 by default and throws
                // ArgumentException for a salt shorter than 8 bytes.
                Rfc2898DeriveBytes hashgenerator = new Rfc2898DeriveBytes(data, salt);
                // The count is set before GetBytes reads it; the same data, salt and count always
                // reproduce the same 24 bytes, so stored hashes can be compared.
                hashgenerator.IterationCount = PBKDF2ITERATIONS;
                return hashgenerator.GetBytes(HASHBYTESIZE);
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GenerateRandomEntropy():Exception occurred while generating random entropy : " + ex.Message);
                throw ex;
            }
            
        }

        /// <summary>
        /// Gets the checksum of the file
        /// </summary>
        /// <param name="file">file whose checkum is required</param>
        /// <returns>file checksum</returns>
        public static string GetChecksum(string file)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    SHA512 sha = SHA512.Create();
                    byte[] checksum = sha.ComputeHash(stream);
                    // BitConverter gives uppercase hex pairs joined by dashes; removing them
                    // leaves 128 hex characters for the 64-byte digest.
                    return BitConverter.ToString(checksum).Replace("-", String.Empty);
                }
            }
            catch (Exception ex)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::Common:GetChecksum():Exception occurred while doing checksum of the file." + ex.Message);
                throw ex;
            }
            
        }
        
        /// <summary>
        /// Encrypts data
        /// </summary>
        /// <param name="plainText">text to be encrypted</param>
        /// <returns>encrypted text</returns>
        private static byte[] EncryptData(string plainText)
        {
            byte[] retValue = null;

            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:EncryptData()");
                // Empty text is rejected as well as null, so encrypting an empty string throws
                // instead of returning a ciphertext.
                if (plainText == null || plainText.Length <= 0)
                {
                    throw new ArgumentNullException("PlainText is null");
                }

                if (key == null || key.Length <= 0)
                {
                    throw new ArgumentNullException("Key is null");
                }

                if (iv == null || iv.Length <= 0)
                {
                    throw new ArgumentNullException("IV is null");
                }

                // AesManaged defaults to CBC with PKCS7 padding, so output is the UTF-8 byte count
                // rounded up to a multiple of 16; a 16-byte input gains a full padding block and
                // yields 32 bytes.
                using (AesManaged aesAlg = new AesManaged())
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;

                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {

                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {
                                swEncrypt.Write(plainText);
                            }
                            // Disposing the writer closes the CryptoStream, which writes the final
                            // padded block; reading earlier would lose it, and ToArray still works
                            // on the closed MemoryStream.
                            retValue = msEncrypt.ToArray();
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "End::NordaVo.MC.Security::Common:EncryptData()");

            }
            catch (Exception e)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVo.MC.Security::Common:EncryptData() : " + e.Message);
                throw (e);
            }
            return retValue;
        }

        /// <summary>
        /// Decrypts a given text
        /// </summary>
        /// <param name="input">text to be decrypted</param>
        /// <returns>decrypted text</returns>
        private static string DecryptData(string input)
        {
            string retValue = String.Empty;
            try
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:DecryptData()");

                if (input == null || input.Length <= 0)
                {
                    throw new ArgumentNullException("input");
                }

                if (key == null || key.Length <= 0)
                {
                    throw new ArgumentNullException("key");
                }

                if (iv == null || iv.Length <= 0)
                {
                    throw new ArgumentNullException("IV");
                }

                // Text that is not valid Base64 throws FormatException, which is logged and
                // rethrown.
                byte[] cipherText = Convert.FromBase64String(input);

                if (cipherText == null || cipherText.Length <= 0)
                {
                    throw new ArgumentNullException("cipherText");
                }

                // Must match EncryptData's key and IV; a different key or altered ciphertext
                // usually fails padding removal with a CryptographicException.
                using (AesManaged aesAlg = new AesManaged())
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;

                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                            {
                                // StreamReader decodes as UTF-8 unless it finds a byte order mark,
                                // matching the writer in EncryptData.
                                retValue = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Info, "Begin::NordaVo.MC.Security::Common:DecryptData()");

            }
            catch (Exception e)
            {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.Error, "Exception::NordaVo.MC.Security::Common:DecryptData() : " + e.Message);
                throw (e);

            }

            return retValue;
        }
        
    }


}
