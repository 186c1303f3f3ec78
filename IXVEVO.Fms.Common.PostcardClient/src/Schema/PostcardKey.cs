using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Schema
{
    /// <summary>
    /// Order values write domain, postcard_secret_key_id, key_agreement and then entity_signature,
    /// which is not the declaration order.
    /// </summary>
    public class PostcardKey
    {
        /// <summary>
        /// Domain attribute is required
        /// </summary>
        [JsonProperty(PropertyName = "domain", Order = 1)]
        public string Domain { get; set; }

        [JsonProperty(PropertyName = "entity_signature", Order = 4)]
        public EntitySignature EntitySignatureValue { get; set; }

        [JsonProperty(PropertyName = "key_agreement", Order = 3)]
        public KeyAgreement KeyAgreementValue { get; set; }

        /// <summary>
        /// Used by Hardware Agents to specify what secret they used to encrypt the shared secret.
        /// </summary>
        [JsonProperty(PropertyName = "postcard_secret_key_id", Order = 2)]
        public string KeyId { get; set; }
    }
}
