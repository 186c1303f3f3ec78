using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    /// <summary>
    /// Exception for the CSR creation.
    /// </summary>
    [Serializable]
    public class CsrCreationException : Exception
    {
        /// <summary>
        /// Constructor for CSR creation exception.
        /// </summary>
        public CsrCreationException()
        {
        }

        /// <summary>
        /// Constructor for CSR creation exception capturing the error message.
        /// </summary>
        /// <param name="message">Message to catch.</param>
        public CsrCreationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor for CSR creation exception capturing the error message with exception.
        /// </summary>
        /// <param name="message">Message to catch.</param>
        /// <param name="exception">Exception need to to be caught.</param>
        public CsrCreationException(string message, Exception exception)
            : base(message, exception)
        {
        }

        /// <summary>
        /// Serialization constructor for CSR creation exception.
        /// </summary>
        /// <param name="info">Serialized object data containing the information that is required to serialize an object.</param>
        /// <param name="context">Streaming context.</param>
        protected CsrCreationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
