/*
 * A JSON wrapper whose only member, rsa_kem, is serialized as a nested object.
 */
using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Schema
{
    public class KeyAgreement
    {
        /// <summary>
        /// RSA key exchange.
        /// </summary>
        [JsonProperty(PropertyName = "rsa_kem")]
        public RsaKem RsaKemValue { get; set; }
    }
}
