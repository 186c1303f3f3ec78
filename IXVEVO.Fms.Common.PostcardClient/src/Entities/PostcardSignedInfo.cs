/*
 * Models the postcard_signed_info JSON object for Newtonsoft, with each property's wire name and
 * position fixed by its JsonProperty attribute. Required.Always fields make deserialization fail
 * when they are absent and serialization fail when they are null. The keys and messages
 * collections are getter-only and created on first access, so the serializer fills them in place
 * when reading and always finds them non-null when writing.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

using IXVEVO.Fms.Common.PostcardClient.Schema;

namespace IXVEVO.Fms.Common.PostcardClient.Entities
{
    public class PostcardSignedInfo
    {
        private Collection<PostcardKey> keys;
        private Collection<PostcardMessage> messages;

        [JsonProperty(PropertyName = "version", Required = Required.Always, Order = 1)]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "mime_type", Required = Required.Always, Order = 2)]
        public string MimeType { get; set; }

        [JsonProperty(PropertyName = "application_id", Required = Required.Always, Order = 3)]
        public string ApplicationId { get; set; }

        [JsonProperty(PropertyName = "entity_id", Required = Required.Always, Order = 4)]
        public string EntityId { get; set; }

        [JsonProperty(PropertyName = "creator", Required = Required.Always, Order = 5)]
        public string Creator { get; set; }

        [JsonProperty(PropertyName = "postcard_id", Required = Required.Always, Order = 6)]
        public string PostcardId { get; set; }

        [JsonProperty(PropertyName = "timestamp", NullValueHandling = NullValueHandling.Ignore, Order = 7)]
        public string Timestamp { get; set; }

        /// <summary>
        /// A long is never null, so NullValueHandling.Ignore has no effect here: seq_num is always
        /// written, and is 0 when unset.
        /// </summary>
        [JsonProperty(PropertyName = "seq_num", NullValueHandling = NullValueHandling.Ignore, Order = 8)]
        public long SeqNum { get; set; }

        [JsonProperty(PropertyName = "key_id", Required = Required.Always, Order = 9)]
        public string KeyId { get; set; }

        #region Entity collections

        [JsonProperty(PropertyName = "keys", NullValueHandling = NullValueHandling.Ignore, Order = 10)]
        public Collection<PostcardKey> Keys
        {
            get
            {
                if (keys == null)
                {
                    keys = new Collection<PostcardKey>();
                }
                return keys;
            }
        }

        /// <summary>
        /// Overrides the default behaviour of the NullValueHandling on Serialization for lists and objects. LT-8816
        /// </summary>
        public bool ShouldSerializeKeys()
        {
            // Newtonsoft calls ShouldSerializeKeys by naming convention. Reading the field rather
            // than Keys avoids creating a list. An empty or absent list omits "keys" entirely,
            // which NullValueHandling alone cannot do because the getter never yields null.
            if (keys == null || keys.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike Keys, this property has no ShouldSerialize method, so an empty collection still
        /// writes "messages" as an empty array.
        /// </summary>
        [JsonProperty(PropertyName = "messages", Order = 11)]
        public Collection<PostcardMessage> Messages
        {
            get
            {
                if (messages == null)
                {
                    messages = new Collection<PostcardMessage>();
                }
                return messages;
            }
        }

        #endregion Entity collections

        [JsonProperty(PropertyName = "control", NullValueHandling = NullValueHandling.Ignore, Order = 12)]
        public PostcardMessage Control { get; set; }
    }
}
