namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Describes an error encountered while performing a device solution operation.
    /// </summary>
    [Serializable]
    public class EapDeviceException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EapDeviceException" /> class.
        /// </summary>
        public EapDeviceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EapDeviceException" /> class.
        /// </summary>
        /// <param name="message">
        /// Message describing the exception.
        /// </param>
        public EapDeviceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EapDeviceException" /> class.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected EapDeviceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EapDeviceException" /> class.
        /// </summary>
        /// <param name="message">
        /// Message describing the exception.
        /// </param>
        /// <param name="innerException">
        /// Exception that occurred while device operation was being performed.
        /// </param>
        public EapDeviceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
