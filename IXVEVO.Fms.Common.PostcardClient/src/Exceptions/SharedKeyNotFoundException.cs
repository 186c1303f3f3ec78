/*
 * A PostcardException subtype with no extra state. Its four constructors forward a message, an
 * inner exception or serialization data to the base, so callers can tell it apart only by its
 * type.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    [Serializable]
    public class SharedKeyNotFoundException : PostcardException
    {
        public SharedKeyNotFoundException(string message, Exception exception)
            : base(message, exception)
        {
        }
        public SharedKeyNotFoundException()
            : base()
        {
        }

        public SharedKeyNotFoundException(string message)
            : base(message)
        {
        }

        protected SharedKeyNotFoundException(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
        }
    }
}
