namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    /// <summary>
    /// Xmpp ibb response class which replying to MPClient for transferring a huge download into small pieces.
    /// </summary>
    [DataContract]
    public class IbbResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IbbResponse"/> class.
        /// </summary>
        public IbbResponse() : this(NewId, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IbbResponse"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public IbbResponse(byte[] data) : this(NewId, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IbbResponse"/> class.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="data">The data.</param>
        public IbbResponse(string id, byte[] data)
        {
            // A null id leaves ResponseId unset, so a response built this way carries no id unless
            // one is assigned later.
            if (id != null)
            {
                this.ResponseId = id;
            }

            // Data may be null, as the parameterless constructor passes; readers must handle a
            // missing payload.
            this.Data = data;
        }

        /// <summary>
        /// Gets New Id.
        /// </summary>
        public static string NewId
        {
            // Uses the same "xmpp-ibb-" prefix as the request ids, and each read yields a fresh
            // GUID-based id.
            get
            {
                return "xmpp-ibb-" + Guid.NewGuid();
            }
        }

        /// <summary>
        /// Gets or sets the response Id.
        /// </summary>
        [DataMember]
        public string ResponseId { get; set; }

        /// <summary>
        /// Gets or sets the data array.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] Data { get; set; }
    }   
}
