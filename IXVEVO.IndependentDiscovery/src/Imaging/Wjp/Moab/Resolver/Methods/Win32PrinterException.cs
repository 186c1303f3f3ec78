namespace IXVEVO.Imaging.Wjp.Moab.Resolver.Methods
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents and encapsulates exception information for the WJP Resolver
    /// </summary>
    [Serializable]
    public class Win32PrinterException : Discovery.Client.DiscoveryException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Win32PrinterException" /> class
        /// </summary>
        public Win32PrinterException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Win32PrinterException" /> class
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public Win32PrinterException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Win32PrinterException" /> class
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The inner exception</param>
        public Win32PrinterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Win32PrinterException" /> class
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Context that may be serialized.</param>
        protected Win32PrinterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
