using IXVEVO.Fms.Common.PostcardClient.Entities;
using IXVEVO.Fms.Common.PostcardClient.Utils.Cipher;

namespace IXVEVO.Fms.Common.PostcardClient.Utils
{
    /// <summary>
    /// Provides methods for Integrity Check like Generate Hash, Validate Signatures using keys
    /// </summary>
    public interface IIntegrityValidator
    {
        /// <summary>
        /// Validates Signatures from PostcardContent and Postcard
        /// </summary>
        /// <param name="inputContent">input postcard content</param>
        /// <param name="key">key</param>
        /// <param name="postcardSignatureToBeValidated">postcard signature to be validated</param>
        void ValidateHashAndSignature(string inputContent, byte[] key, PostcardSignature postcardSignatureToBeValidated);

        /// <summary>
        /// Generates Hash and Signatures for input content like Postcard, Postcard Content
        /// </summary>
        /// <param name="inputContent">input postcard or content</param>
        /// <param name="key">key</param>
        /// <returns>object Signature</returns>
        PostcardSignature GenerateHashAndSignatures(string inputContent, byte[] key);

        /// <summary>
        /// Generates Hash and Signatures for input content like Postcard, Postcard Content during key negotiation
        /// </summary>
        /// <param name="inputContent">input content</param>
        /// <returns>object of Postcard Signature</returns>
        PostcardSignature GenerateHashAndSignaturesForKeyNegotiation(string inputContent);

        /// <summary>
        /// Validates Key Signature
        /// </summary>
        /// <param name="cipherData">cipher data</param>
        /// <param name="cipherKey">cipher key</param>
        /// <param name="signatureToBeValidated">signature to be validated</param>
        void ValidateKeySignature(CipherData cipherData, ICipherKey cipherKey, byte[] signatureToBeValidated);

        /// <summary>
        /// Returns Key Signature
        /// </summary>
        /// <param name="array">Signature</param>
        byte[] GenerateKeySignature(byte[] array);
    }
}
