namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Xmpp ibb request class which used by MPClient sending IQ get to MPServer.
    /// MPClient might tranferring a huge download into small pieces by calling IbbRequest/IbbResponse sync function.
    /// </summary>
    [DataContract]
    public class IbbRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IbbRequest"/> class.
        /// </summary>
        public IbbRequest() : this(NewId, null, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IbbRequest"/> class.
        /// </summary>
        /// <param name="data">The payload data.</param>
        public IbbRequest(byte[] data) : this(NewId, data, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IbbRequest"/> class.
        /// </summary>
        /// <param name="id">The request Id.</param>
        /// <param name="data">The payload data.</param>
        /// <param name="jid">The target jid.</param>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "jid")]
        public IbbRequest(string id, byte[] data, string jid)
        {
            // A null id leaves ResponseId unset (null) rather than generating one; only the
            // shorter constructors supply a fresh id through NewId.
            if (id != null)
            {
                this.ResponseId = id;
            }

            this.Data = data;
            // Jid is stored as given; the parameterless and data-only constructors pass an empty
            // string, never null.
            this.Jid = jid;
            // The stopwatch starts at construction, so elapsed time counts from when the request
            // object is built, not from when it is sent.
            this.Stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Gets New Id.
        /// </summary>
        public static string NewId
        {
            // Each read returns a new value, for example "xmpp-ibb-" followed by a GUID in its
            // default hyphenated form, so two reads never give the same id.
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
        /// Gets or sets the target jid.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Jid")]
        [DataMember]
        public string Jid { get; set; }

        /// <summary>
        /// Gets or sets the data array.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the count timeout value.
        /// </summary>
        public Stopwatch Stopwatch { get; set; }
    }   
}
