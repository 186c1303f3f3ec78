/*
 * Serializable SNMP exception that also carries AttemptedGetOidCount, the number of OIDs in the
 * attempted get. GetObjectData adds that count to the serialization data before the base
 * exception's fields.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary
{
    [Serializable]
    public class SnmpTooBigErrorException : SnmpException
    {
        public int AttemptedGetOidCount { get; set; }

        public SnmpTooBigErrorException()
        {
        }

        public SnmpTooBigErrorException(string message)
            : base(message)
        {
        }

        public SnmpTooBigErrorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SnmpTooBigErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Guard throws on a null info before any value is added.
            Guard.ArgumentNotNull(info, "info");

            // The count is stored under the key AttemptedGetOidCount.
            info.AddValue("AttemptedGetOidCount", AttemptedGetOidCount);

            base.GetObjectData(info, context);
        }
    }
}
