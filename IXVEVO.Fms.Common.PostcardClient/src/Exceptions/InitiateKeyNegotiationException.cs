using System;
using System.Runtime.Serialization;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    /// <summary>
    /// An exception containing the client's instructions regarding how the Hardware Agent should proceed
    /// to initiate a new secret exchange.
    /// </summary>
    [Serializable]
    public class InitiateKeyNegotiationException : PostcardException
    {
        /// <summary>
        /// The key of the data field containing the client response.
        /// </summary>
        public static readonly string DataKey = "PostcardInstruction";

        /// <summary>
        /// The actual instruction from the client
        /// </summary>
        private readonly string clientResponseMessage;

        #region Constructors

        /// <summary>
        /// Leaves the instruction null, so serialization stores null under DataKey.
        /// </summary>
        public InitiateKeyNegotiationException()
            : base()
        {
        }

        /// <summary>
        /// The message doubles as the client instruction that is written under DataKey on
        /// serialization.
        /// </summary>
        public InitiateKeyNegotiationException(string message)
            : base(message)
        {
            this.clientResponseMessage = message;
        }

        public InitiateKeyNegotiationException(string message, Exception exception) 
            : base(message, exception)
        {
            this.clientResponseMessage = message;
        }

        protected InitiateKeyNegotiationException(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
        }

        #endregion

        #region Overrides
        #region ISerializable overrides

        /// <summary>
        /// Adds the instruction under DataKey before the base data. The constructors that take a
        /// message store it; the parameterless one does not.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // validate arguments
            Guard.ArgumentNotNull(info, "info");
            info.AddValue(DataKey, this.clientResponseMessage);
            base.GetObjectData(info, context);
        }

        #endregion
        #endregion
    }
}
