using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Schema
{

    /// <summary>
    /// One message entry. Compression and encryption are plain strings;
    /// PostcardCompression.GetCompression and PostcardEncryption.GetEncryption map them back to
    /// modes, turning unknown values into None. Only iv omits null; other null fields are written
    /// as JSON null.
    /// </summary>
    public class PostcardMessage
    {
        /// <summary>
        /// The content_type of the message:
        /// "application/vnd.hpi.postcard+json", 
        /// "application/vnd.hpi.postcard.service_instruction+json", 
        /// "application/xml", 
        /// "application/json".
        /// </summary>
        [JsonProperty(PropertyName = "content_type", Order = 1)]
        public string ContentType { get; set; }

        /// <summary>
        /// The "compression" attribute, if present, indicates the compression format used to compress the content element. 
        /// Valid compression methods are "none" and "gzip".
        /// </summary>
        [JsonProperty(PropertyName = "compression", Order = 2)]
        public string Compression { get; set; }

        /// <summary>
        /// The content attribute of a message is encrypted by default using "aes_128" . 
        /// The content is encrypted by the initiator of a request before appending it to the postcard_signed_info element.
        /// Once the content of a postcard is decrypted, the decrypted content MUST NOT be re-encrypted
        /// </summary>
        [JsonProperty(PropertyName = "encryption", Order = 3)]
        public string Encryption { get; set; }

        /// <summary>
        /// IV used to encrypt/decrypt the shared secret.
        /// </summary>
        [JsonProperty(PropertyName = "iv", Order = 4, NullValueHandling = NullValueHandling.Ignore)]
        public string IV { get; set; }

        /// <summary>
        /// The content attribute contains the actual content of the PostCard to be  transferred and processed. 
        /// </summary>
        [JsonProperty(PropertyName = "content", Order = 5)]
        public string Content { get; set; }
    }
}
