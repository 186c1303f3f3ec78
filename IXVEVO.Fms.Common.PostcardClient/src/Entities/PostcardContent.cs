/*
 * Models the top-level postcard JSON object for Newtonsoft serialization: signed info first, then
 * hash, then signatures, in the order set by each JsonProperty Order.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

using IXVEVO.Fms.Common.PostcardClient.Schema;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    /// <summary>
    /// Entity class to represent the Postcard contents. It holds all the required attributes for the Postcard protocol.
    /// </summary>
    public class PostcardContent
    {
        private Collection<Signatures> signaturesValue;

        /// <summary>
        /// Required.Always makes Newtonsoft reject a document that lacks this value and throw when
        /// serializing it as null; Hash follows the same rule.
        /// </summary>
        [JsonProperty("postcard_signed_info",
            Required = Required.Always, Order = 1)]
        public PostcardSignedInfo PostcardSignedInfoValue
        {
            get;
            set;
        }

        [JsonProperty("hash", Required = Required.Always, Order = 2)]
        public string Hash
        {
            get;
            set;
        }

        [JsonProperty("signatures",
            NullValueHandling = NullValueHandling.Ignore, Order = 3)]
        public Collection<Signatures> SignaturesValue
        {
            get
            {
                // Lazy creation means the getter never returns null, so NullValueHandling.Ignore
                // never omits this property. A postcard with no signatures therefore serializes
                // "signatures" as an empty array.
                if (signaturesValue == null)
                {
                    signaturesValue = new Collection<Signatures>();
                }
                return signaturesValue;
            }
            set { this.signaturesValue = value; }
        }
    }
}
