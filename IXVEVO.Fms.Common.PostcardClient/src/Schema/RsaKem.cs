using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Schema
{
    /// <summary>
    /// Order values write server_public_key_id, key_data, then entity_signature_validation, the
    /// reverse of the declaration order.
    /// </summary>
    public class RsaKem
    {
        /// <summary>
        /// Name of cert with the signature key to verify the key data signature.
        /// </summary>
        [JsonProperty(PropertyName = "entity_signature_validation", Order = 3)]
        public string EntitySignatureValidation { get; set; }

        /// <summary>
        /// Base64 encoded combine output value from RSA KDF
        /// </summary>
        [JsonProperty(PropertyName = "key_data", Order = 2)]
        public string KeyData { get; set; }

        /// <summary>
        /// Provides the name of the certificate that should be used to for key exchange.
        /// </summary>
        [JsonProperty(PropertyName = "server_public_key_id", Order = 1)]
        public string ServerPublicKeyId { get; set; }
    }
}
