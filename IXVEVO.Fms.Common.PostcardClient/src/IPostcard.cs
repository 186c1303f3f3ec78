using System.Net;

namespace IXVEVO.Fms.Common.PostcardClient
{
    using IXVEVO.Fms.Common.PostcardClient.Client;

    using Client;
    using Entities;

    /// <summary>
    /// Interface that provides methods to process a Postcard
    /// </summary>
    public interface IPostcard
    {
        /// <summary>
        /// Validates for the postcard and decrypts it to retrieve application data for handlers
        /// </summary>
        /// <param name="postcard">JSON string of Postcard</param>
        /// <returns>object of PostcardData(Decrypted Data)</returns>
        PostcardData ValidateAndDecryptPostcard(string postcard);

        /// <summary>
        /// Encrypts the data and returns Postcard. Signs SignedInfo and PostCardData for data integrity check at DC
        /// </summary>
        /// <param name="postcardData">object of PostcardData</param>
        /// <returns>JSON string of Postcard</returns>
        string EncryptPostcard(PostcardData postcardData);

        /// <summary>
        /// Generates Postcard for key negotiation. Generates encrypted state and signature using CRQ and CRL. Returns JSON string of Postcard
        /// </summary>
        /// <param name="postcardData">object of PostcardData</param>
        /// <returns>JSON string of Postcard</returns>
        string GeneratePostcardForKeyNegotiation(PostcardData postcardData);

        /// <summary>
        /// Generates Encrypted Key
        /// </summary>
        /// <param name="cloudId">cloud id of device</param>
        /// <param name="entityId">device id</param>
        /// <param name="applicationId">application id</param>
        /// <returns>encrypted key of device</returns>
        string GenerateEntityKey(string cloudId, string entityId, string applicationId);

        /// <summary>
        /// Updates Sequence number on error in postcard request operations from FMS Server
        /// </summary>
        /// <param name="status">HttpStatus code of response from DC</param>
        /// <param name="postcardEntityId">postcard entity Id</param>
        /// <returns>true or false</returns>
        bool HandleError(HttpStatusCode status, string postcardEntityId); 
    }
}
