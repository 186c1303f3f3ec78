/*
 * Defines the exception that ScheduledDiscoveryDS throws when a LiteDB operation fails, with the
 * usual set of exception constructors.
 */
namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class PersistenceException : Exception
    {
        public PersistenceException()
        {
        }

        public PersistenceException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor that backs the Serializable attribute.
        /// </summary>
        protected PersistenceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public PersistenceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
