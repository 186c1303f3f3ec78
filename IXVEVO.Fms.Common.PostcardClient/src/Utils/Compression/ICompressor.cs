namespace IXVEVO.Fms.Common.PostcardClient.Utils.Compression
{
    /// <summary>
    /// Provides methods to compress and uncompress byte array
    /// </summary>
    public interface ICompressor
    {
        /// <summary>
        /// Compresses Byte Array
        /// </summary>
        /// <param name="array">content to compress</param>
        /// <returns>raw</returns>
        byte[] CompressByteArray(byte[] array);

        /// <summary>
        /// Uncompresses Byte Array
        /// </summary>
        /// <param name="array">content to uncompress</param>
        /// <returns>raw</returns>
        byte[] UncompressByteArray(byte[] array);
    }
}
