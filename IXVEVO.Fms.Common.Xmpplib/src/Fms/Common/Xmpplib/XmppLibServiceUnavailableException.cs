namespace IXVEVO.Fms.Common.Xmpplib
{
    using System;
#if !WINDOWS_PHONE71 && !WINDOWS_PHONE8
    using System.Runtime.Serialization;
#endif
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The exception that is thrown when the Xmpp service is unavailable.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "XmppLib")]
    public class XmppLibServiceUnavailableException : XmppLibException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibServiceUnavailableException"/> class.
        /// </summary>
        public XmppLibServiceUnavailableException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibServiceUnavailableException"/> class with a given error message.
        /// </summary>
        /// <param name="message">The message to indicate the cause of the exception.</param>
        public XmppLibServiceUnavailableException(string message)
            : base(message)
        {
        }

#if !WINDOWS_PHONE71 && !WINDOWS_PHONE8

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibServiceUnavailableException"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The stream context.</param>
        protected XmppLibServiceUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
#endif

        /// <summary>
        /// Initializes a new instance of the <see cref="XmppLibServiceUnavailableException"/> class with a given error message and a reference to the exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that indicates the reason this exception was thrown.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public XmppLibServiceUnavailableException(string message, Exception innerException)
            : base(message, innerException)        
        {   
        }
    }
}
