namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
#if !WINDOWS_PHONE71 && !WINDOWS_PHONE8
    using System.Runtime.Serialization;
#endif
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents errors that occur during sending or receving by using the Xmpp Library.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "XmppLib")]
    public class XmppLibException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibException"/> class without properties.
        /// </summary>
        public XmppLibException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that indicates the reason this exception was thrown.</param>
        public XmppLibException(string message)
            : base(message)
        {
        }

#if !WINDOWS_PHONE71 && !WINDOWS_PHONE8

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected XmppLibException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
#endif

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that indicates the reason this exception was thrown.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public XmppLibException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
