namespace IXVEVO.Fms.Common.PostcardClient.Utils
{
    /// <summary>
    /// Provides Derived Key generator method
    /// </summary>
    public interface IDKGenerator
    {
        /// <summary>
        /// Generates derived key used for encryption. The 128 bit Message Authentication Key (MAK) is the first 16 bytes of the derived key.
        /// The 128 bit Message Encryption Key (MEK) is the remaining 16 bytes of the derived key.  
        /// </summary>
        /// <param name="password">raw</param>
        /// <param name="salt">raw</param>
        /// <returns>Derived key byte array</returns>
        byte[] GenerateDK(byte[] password, byte[] salt);
    }
}
