namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    /// <summary>
    /// Interface that provides method for Postcard related operations - Create, Update, Get, Delete
    /// </summary>
    public interface IPostcardEntityRepository
    {
        /// <summary>
        /// Creates Postcard
        /// </summary>
        /// <param name="postcardEntity">object of Postcard Entity</param>
        void CreatePostcard(PostcardEntity postcardEntity);

        /// <summary>
        /// Updates Postcard
        /// </summary>
        /// <param name="postcardEntity">object of Postcard Entity</param>
        void UpdatePostcard(PostcardEntity postcardEntity);

        /// <summary>
        /// Retrieves Postcard
        /// </summary>
        /// <param name="deviceId">device id for postcard</param>
        /// <returns>object Postcard Entity</returns>
        PostcardEntity GetPostcard(string deviceId);

        /// <summary>
        /// Deletes Postcard
        /// </summary>
        /// <param name="postcardEntity"></param>
        void DeletePostcard(PostcardEntity postcardEntity);

        /// <summary>
        /// Gets Postcard Server Certificate Common Name
        /// </summary>
        string PostcardServerCertificateCN { get; } 

        /// <summary>
        /// Gets Postcard Jam Certificate Common Name
        /// </summary>
        string PostcardJamCertificateCN { get; } 

    }
}
