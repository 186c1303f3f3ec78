using IXVEVO.Fms.Common.PostcardClient.Utils.Cipher;

namespace IXVEVO.Fms.Common.PostcardClient.Utils
{
    /// <summary>
    /// Provides Postcard cipher methods for encryption and decryption
    /// </summary>
    public interface IPostcardCipher
    {
        /// <summary>
        /// Decrypts Postcard
        /// </summary>
        /// <param name="cipherData">object of cipher Data</param>
        /// <param name="cipherKey">object of cipher Key</param>
        /// <returns>raw</returns>
        byte[] Decrypt(CipherData cipherData, ICipherKey cipherKey);

        /// <summary>
        /// Encrypts Postcard
        /// </summary>
        /// <param name="cipherData">raw</param>
        /// <param name="cipherKey">object of cipher Key</param>
        /// <returns>raw</returns>
        byte[] Encrypt(byte[] cipherData, ICipherKey cipherKey);

        /// <summary>
        /// Decrypts content using key ans iv
        /// </summary>
        /// <param name="content">raw</param>
        /// <param name="key">raw</param>
        /// <param name="iv">initialization vector</param>
        /// <returns>decrypted content</returns>
        byte[] Decrypt(byte[] content, byte[] key, byte[] iv);

        /// <summary>
        /// Encrypts content using key ans iv
        /// </summary>
        /// <param name="content">raw</param>
        /// <param name="key">raw</param>
        /// <param name="iv">initialization vector</param>
        /// <returns>encrypted content</returns>
        byte[] Encrypt(byte[] content, byte[] key, byte[] iv);
    }
}
