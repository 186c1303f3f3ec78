/*
 * Root of the client's exception types, so a single catch of PostcardException handles every
 * subtype here. It only forwards the standard constructors, including the protected serialization
 * one, to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    /// <summary>
    /// Base exception for any Postcard error
    /// </summary>
    [Serializable]
    public class PostcardException : Exception
    {
        public PostcardException(string message, Exception error) :
            base(message, error)
        {
        }

        protected PostcardException(SerializationInfo info, StreamingContext streamContext) :
            base(info, streamContext)
        {
        }

        public PostcardException()
        {
        }

        public PostcardException(string message)
            : base(message)
        {
        }
    }
}
