/*
 * Adds no state of its own beyond PostcardException. Its four constructors pass through a message,
 * an inner exception or serialization data, so catching PostcardException also catches it.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    /// <summary>
    /// Signifies that an incoming postcard is not valid
    /// </summary>
    [Serializable]
    public class InvalidPostcardException : PostcardException
    {
        #region Constructors

        public InvalidPostcardException(string message, Exception error) :
            base(message, error)
        {
        }

        /// <summary>
        /// Serializable exceptions need this constructor so they can be rebuilt from serialized
        /// data.
        /// </summary>
        protected InvalidPostcardException(SerializationInfo info, StreamingContext streamContext) :
            base(info, streamContext)
        {
        }

        public InvalidPostcardException()
        {
        }

        public InvalidPostcardException(string message)
            : base(message)
        {
        }
        #endregion
    }
}
