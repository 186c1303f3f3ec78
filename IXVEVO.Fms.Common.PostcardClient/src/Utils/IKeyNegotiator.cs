using IXVEVO.Fms.Common.PostcardClient.Entities;
using IXVEVO.Fms.Common.PostcardClient.Schema;

namespace IXVEVO.Fms.Common.PostcardClient.Utils
{
    /// <summary>
    /// Provides methods to generate Keys and Signatures
    /// </summary>
    public interface IKeyNegotiator
    {
        /// <summary>
        /// Validates Keys and returns salt, for retrieving/generating shared secret
        /// </summary>
        /// <param name="postcardContent">input Postcard Content</param>
        /// <returns>byte[] salt</returns>
        byte[] ValidateKeysAndGenerateSalt(PostcardContent postcardContent);

        /// <summary>
        /// Generates keys and signatures and return Postcard Content
        /// </summary>
        /// <param name="salt">input salt</param>
        /// <returns>object PostcardContent</returns>
        PostcardContent GenerateKeysAndSignatures(byte[] salt);
    }
}
