/*
 * Signals a signature failure as a PostcardException. It keeps the constructing message in a
 * private field, which is also written into serialized data.
 */
using System;
using System.Runtime.Serialization;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    [Serializable]
    public class InvalidSignatureException : PostcardException
    {
        /// <summary>
        /// Holds the message given to the constructors that take one; it stays null after the
        /// parameterless or serialization constructors.
        /// </summary>
        private string clientResponseMessage;
        #region Constructors

        public InvalidSignatureException()
            : base()
        {
        }

        public InvalidSignatureException(string message)
            : base(message)
        {
            this.clientResponseMessage = message;
        }

        public InvalidSignatureException(string message, Exception exception)
            : base(message, exception)
        {
            this.clientResponseMessage = message;
        }

        protected InvalidSignatureException(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
        }


        #endregion

        #region Overrides
        #region ISerializable overrides

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // validate arguments
            Guard.ArgumentNotNull(info, "info");
            // Adds the stored message under the "ClientResponseMessage" key, then lets the base
            // exception add its standard fields.
            info.AddValue("ClientResponseMessage", this.clientResponseMessage);
            base.GetObjectData(info, context);
        }

        #endregion
        #endregion
    }
}
