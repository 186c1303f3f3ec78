/*
 * Exception the composer throws when a required plugin object is missing, with the standard set of
 * exception constructors.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Fms.Proxy.MefComposer
{
    [Serializable]
    public class ComposerException : Exception
    {
        /// <summary>
        /// Default message for the constructors that take none.
        /// </summary>
        private const string composerFailed = "Composition Exception";

        public ComposerException()
            : this(composerFailed)
        {
        }

        public ComposerException(string message)
            : base(message)
        {
        }

        public ComposerException(Exception innerException)
            : this(composerFailed, innerException) 
        { 
        }

        public ComposerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor, which lets this serializable exception cross remoting
        /// boundaries.
        /// </summary>
        protected ComposerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
