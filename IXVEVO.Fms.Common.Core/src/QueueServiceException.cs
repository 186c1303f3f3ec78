/*
 * Defines a serializable exception for queue service failures, whose constructors all pass their
 * arguments straight to Exception.
 */
using System;

namespace IXVEVO.Fms.Common.Core
{
    /// <summary>
    /// 队列服务 异常
    /// </summary>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class QueueServiceException : Exception
    {
        public QueueServiceException() { }
        public QueueServiceException(string message) : base(message) { }
        /// <summary>
        /// Rebuilds the exception from serialized data so the Serializable attribute works under
        /// runtime serialization.
        /// </summary>
        protected QueueServiceException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        /// <summary>
        /// Keeps the underlying failure available as InnerException.
        /// </summary>
        public QueueServiceException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
