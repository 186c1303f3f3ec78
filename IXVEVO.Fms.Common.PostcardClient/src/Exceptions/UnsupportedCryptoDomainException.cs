/*
 * A PostcardException subtype that adds no fields or overrides, so callers tell it apart from
 * other postcard failures only by its type. Its four constructors forward a message, an inner
 * exception and serialization data unchanged.
 */
using System;
using System.Runtime.Serialization;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.PostcardClient.Exceptions
{
    [Serializable]
    public class UnsupportedCryptoDomainException : PostcardException
    {
        #region Constructors

        public UnsupportedCryptoDomainException()
            : base()
        {
        }

        public UnsupportedCryptoDomainException(string message)
            : base(message)
        {
        }

        public UnsupportedCryptoDomainException(string message, Exception exception) 
            : base(message, exception)
        {
        }

        protected UnsupportedCryptoDomainException(SerializationInfo info, StreamingContext streamContext)
            : base(info, streamContext)
        {
        }

        #endregion
    }
}
