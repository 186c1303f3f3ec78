/*
 * One entry in a postcard's signatures list: a signature string and its key id, both required by
 * Newtonsoft when reading and when writing.
 */
using Newtonsoft.Json;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public class Signatures
    {
        [JsonProperty(PropertyName = "signature", Required = Required.Always, Order = 1)]
        public string Signature { get; set; }

        [JsonProperty(PropertyName = "key_id",
            Required = Required.Always, Order = 2)]
        public string KeyId { get; set; }
    }
}
