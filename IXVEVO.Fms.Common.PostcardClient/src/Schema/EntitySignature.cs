using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Schema
{
    /// <summary>
    /// Serialized as pem_certificate; the PEM text travels as a plain string.
    /// </summary>
    public class EntitySignature
    {
        /// <summary>
        /// Certificate whose signature key does the validation
        /// </summary>
        [JsonProperty(PropertyName = "pem_certificate")]
        public string PemCertificate { get; set; }
    }
}
