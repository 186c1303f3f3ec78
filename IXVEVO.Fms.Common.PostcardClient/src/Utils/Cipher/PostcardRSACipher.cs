/*
 * Implements IPostcardCipher with BouncyCastle. It offers raw RSA encryption and decryption of
 * single blocks with a key wrapped in RSACipherKey, and AES in CBC mode with PKCS7 padding for
 * content with a caller-supplied key and IV. Every method checks its arguments first, logs each
 * failure through the shared static tracer and throws PostcardException, wrapping library errors
 * as the inner exception. A fresh BouncyCastle cipher is created on each call, so no cipher state
 * carries over between calls.
 */
using System;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.PostcardClient.Exceptions;

namespace IXVEVO.Fms.Common.PostcardClient.Utils.Cipher
{
    public class PostcardRSACipher : IPostcardCipher
    {
        #region Private Variables

        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(PostcardRSACipher));

        private const string RSA_ALGORITHM_NAME = "RSA";
        private const string AES_CBC_PK7PADDING_TRANSFORMATION_NAME = "AES/CBC/PKCS7Padding";
        private const string BOUNCY_CASTLE_PROVIDER_NAME = "BC";
        private const string AES_ALGORITHM_NAME = "AES";

        #endregion

        #region IPostcardCipher Methods

        /// <summary>
        /// Encrypts the given data using an RSA cipher given a public key
        /// </summary>
        /// <param name="cipherData">The data to encrypt</param>
        /// <param name="cipherKey">The RSA public key to use to encrypt.</param>
        /// <returns>The encrypted data.</returns>
        /// <exception cref="PostcardException">Invalid Postcard; Cryptographic Exception while Encrypting</exception>
        public byte[] Encrypt(byte[] cipherData, ICipherKey cipherKey)
        {
            if (cipherData == null)
            {
                tracer.ErrorMsg("cipherData null");
                throw new PostcardException("cipher Data null");
            }
            // This check also rejects an empty array, so an empty plaintext never reaches the
            // cipher.
            if (cipherData == null || cipherData.Length == 0)
            {
                tracer.ErrorMsg("dataToEncrypt null or empty");
                throw new PostcardException("data To Encrypt null or empty");
            }
            if (cipherKey == null)
            {
                tracer.ErrorMsg("cipherKey null");
                throw new PostcardException("cipher Key null");
            }
            // A key of another ICipherKey type casts to null and is reported the same way as a
            // missing RSA key.
            var rsaCipherKey = cipherKey as RSACipherKey;
            if (rsaCipherKey == null)
            {
                tracer.ErrorMsg("rsaCipherKey null");
                throw new PostcardException("rsa Cipher Key null");
            }
            var publicKey = rsaCipherKey.GetPublicKey();
            byte[] encryptedData = null;

            try
            {
                var cipher = CipherUtilities.GetCipher("RSA/NONE/NoPadding");
                // The cipher is built and initialised on each call; true selects encryption with
                // the public key.
                cipher.Init(true, publicKey);
                // DoFinal handles the data as a single RSA block. Input too large for the key
                // raises a DataLengthException, a CryptoException subtype, which is wrapped below.
                encryptedData = cipher.DoFinal(cipherData);
            }
            catch (CryptoException e)
            {
                // Only CryptoException is wrapped; any other exception type from BouncyCastle
                // passes to the caller unchanged.
                tracer.ErrorMsg("CryptographicException while encrypting", e);
                throw new PostcardException("Cryptographic Exception while encrypting", e);
            }

            return encryptedData;
        }

        /// <summary>
        /// Decrypts the given data using an RSA cipher given a private key
        /// </summary>
        /// <param name="cipherData">The data to decrypt</param>
        /// <param name="cipherKey">The RSA private key to use to decrypt.</param>
        /// <returns>The decrypted data.</returns>
        /// <exception cref="PostcardException">Invalid Postcard; Cryptographic Exception while decrypting</exception>
        public byte[] Decrypt(CipherData cipherData, ICipherKey cipherKey)
        {
            if (cipherData == null)
            {
                tracer.ErrorMsg("cipherData null");
                throw new PostcardException("cipher Data null");
            }
            // The bytes come out of the CipherData wrapper, so a null wrapper and null or empty
            // contents are both rejected before any key check.
            var dataToDecrypt = cipherData.GetCipherData();
            if (dataToDecrypt == null || dataToDecrypt.Length == 0)
            {
                tracer.ErrorMsg("dataToDecrypt null or empty");
                throw new PostcardException("data To Decrypt null or empty");
            }
            if (cipherKey == null)
            {
                tracer.ErrorMsg("cipherKey null");
                throw new PostcardException("cipher Key null");
            }
            var rsaCipherKey = cipherKey as RSACipherKey;
            if (rsaCipherKey == null)
            {
                tracer.ErrorMsg("rsaCipherKey null");
                throw new PostcardException("rsa Cipher Key null");
            }
            var privateKey = rsaCipherKey.GetPrivateKey();
            byte[] decryptedData = null;

            try
            {
                var cipher = CipherUtilities.GetCipher("RSA/NONE/NoPadding");
                // false selects decryption, using the private key taken from the same RSACipherKey
                // wrapper.
                cipher.Init(false, privateKey);
                decryptedData = cipher.DoFinal(dataToDecrypt);
            }
            catch (CryptoException e)
            {
                tracer.ErrorMsg("CryptographicException while decrypting", e);
                throw new PostcardException("Cryptographic Exception while decrypting", e);
            }

            return decryptedData;
        }

        /// <summary>
        /// Decrypts the content using the given key and IV using an aes_128_cbc cipher
        /// </summary>
        /// <param name="content">The data to decrypt</param>
        /// <param name="key">The secret key to use to cipher data.</param>
        /// <param name="iv">The initialization vector to use to cipher data.</param>
        /// <returns>The decrypted data</returns>
        /// <exception cref="PostcardException">Cryptographic Exception while decrypting</exception>
        public byte[] Decrypt(byte[] content, byte[] key, byte[] iv)
        {
            // Only null is rejected for the AES inputs. Lengths are left for BouncyCastle to
            // check, and its errors end up wrapped in PostcardException.
            if (content == null)
            {
                tracer.ErrorMsg("content null");
                throw new PostcardException("content null");
            }
            if (key == null)
            {
                tracer.ErrorMsg("key null");
                throw new PostcardException("key null");
            }
            if (iv == null)
            {
                tracer.ErrorMsg("iv null");
                throw new PostcardException("iv null");
            }

            byte[] output = null;
            try
            {
                // The IV must be one 16-byte AES block, and the key length chooses the AES
                // variant, so a 16-byte key gives AES-128.
                IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");
                ICipherParameters cipherParameters = new ParametersWithIV(new KeyParameter(key), iv);

                cipher.Init(false, cipherParameters);
                // Removing the padding usually fails on a wrong key, a wrong IV or corrupted
                // content. That error, like a bad key or IV length, is caught below.
                output = cipher.DoFinal(content);
            }
            catch (Exception e)
            {
                // Unlike the RSA methods, this catch takes every exception type, so callers only
                // ever see PostcardException from here.
                tracer.ErrorMsg("Exception while decrypting", e);
                throw new PostcardException("Error occurred in Decrypt", e);
            }

            return output;
        }

        /// <summary>
        /// Mirrors the AES Decrypt, with the same checks and cipher but initialised with true.
        /// PKCS7 always adds padding, so the output length is the input rounded up to the next
        /// multiple of 16, with a full extra block when the input is already aligned: 20 bytes
        /// become 32, and 16 bytes also become 32.
        /// </summary>
        public byte[] Encrypt(byte[] content, byte[] key, byte[] iv)
        {
            // Empty content passes these checks and encrypts to a single 16-byte block of padding.
            if (content == null)
            {
                tracer.ErrorMsg("content null");
                throw new PostcardException("content null");
            }
            if (key == null)
            {
                tracer.ErrorMsg("key null");
                throw new PostcardException("key null");
            }
            if (iv == null)
            {
                tracer.ErrorMsg("iv null");
                throw new PostcardException("iv null");
            }
            byte[] output = null;
            try
            {
                IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");
                ICipherParameters cipherParameters = new ParametersWithIV(new KeyParameter(key), iv);

                cipher.Init(true, cipherParameters);
                output = cipher.DoFinal(content);
            }
            catch (Exception e)
            {
                tracer.ErrorMsg("Exception while encrypting", e);
                throw new PostcardException("Cryptographic Exception while encrypting", e);
            }

            return output;
        }

        #endregion
    }
}
