using IXVEVO.Fms.Common.PostcardClient.Entities;

namespace IXVEVO.Fms.Common.PostcardClient.Utils
{
    /// <summary>
    /// Generates Shared Secret and Entity Key
    /// </summary>
    public interface ISecretGenerator
    {
        /// <summary>
        /// Retrieves Shared Secret from Postcard Database
        /// </summary>
        /// <param name="postcardContent">input postcard</param>
        /// <returns>object Post Card Entity that contains shared secret</returns>
        PostcardEntity RetrieveSecret(PostcardContent postcardContent);

        /// <summary>
        /// Gets Secret for the entity
        /// </summary>
        /// <param name="entityId">device id</param>
        /// <returns>object Post Card Entity that contains shared secret</returns>
        PostcardEntity GetSecret(string entityId);

        /// <summary>
        /// Generates Entity Key
        /// </summary>
        /// <param name="cloudId">cloud id of device</param>
        /// <param name="entityId">device id</param>
        /// <param name="applicationId">application id</param>
        /// <returns>entity key</returns>
        string GenerateEntityKey(string cloudId, string entityId, string applicationId);
    }
}
