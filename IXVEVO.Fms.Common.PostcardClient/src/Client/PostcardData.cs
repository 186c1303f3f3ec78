namespace IXVEVO.Fms.Common.PostcardClient.Client
{
    using System.Collections.ObjectModel;

    using IXVEVO.Fms.Common.PostcardClient.Entities;
    using IXVEVO.Fms.Common.PostcardClient.Schema;

    using Newtonsoft.Json;

    /// <summary>
    /// Postcard request data
    /// </summary>
    public class PostcardData
    {
        private Collection<PostcardMessage> messages;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostcardData"/> class.
        /// </summary>
        public PostcardData()
        {
            this.Messages = new Collection<PostcardMessage>();
        }

        /// <summary>
        /// ApplicationType
        /// </summary>
        [JsonIgnore]
        public string ApplicationType { get; set; }

        /// <summary>
        /// Postcard EntityId
        /// </summary>
        [JsonProperty(PropertyName = "entity_id", Order = 1)]
        public string EntityId { get; set; }

        /// <summary>
        /// Application data
        /// </summary>
        [JsonProperty(PropertyName = "messages", Order = 2)]
        public Collection<PostcardMessage> Messages
        {
            get
            {
                // Messages never reads as null. A null assigned through the setter is replaced by
                // a new empty collection on the next read, so callers can add to or enumerate it
                // without checking.
                return this.messages ?? (this.messages = new Collection<PostcardMessage>());
            }
            set
            {
                this.messages = value;
            }
        }
    }
}
