/*
 * Wraps an int cloud proxy id as a typed id derived from FmsId. An int converts to it implicitly
 * or through ToCloudProxyId, and FromCloudProxyId turns it back into an int. Equality goes through
 * the class's own == and != operators, which hand off to the base class helpers.
 */
using System;

namespace IXVEVO.Fms.Common.Plugins
{
    public class CloudProxyId : FmsId
    {
        public CloudProxyId()
        {
        }

        //
        // Summary:
        //     Initializes a new instance of the CloudProxyId class
        //     with an id.
        //
        // Parameters:
        //   id:
        //     The id.
        public CloudProxyId(int id)
            : base(id)
        {
        }

        public static implicit operator CloudProxyId(int value)
        {
            return new CloudProxyId(value);
        }

        /// <summary>
        /// Throws on null rather than returning a default, so a missing id is never mistaken for a
        /// real int value.
        /// </summary>
        public static int FromCloudProxyId(CloudProxyId id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            return id.Value;
        }

        public static CloudProxyId ToCloudProxyId(int value)
        {
            return new CloudProxyId(value);
        }

        /// <summary>
        /// Any object that is not a CloudProxyId arrives here as null and goes through the ==
        /// operator below, so a type mismatch follows the same path as a null.
        /// </summary>
        public override bool Equals(Object obj)
        {
            CloudProxyId id = obj as CloudProxyId;

            return this == id;
        }

        public static bool operator ==(CloudProxyId id1, CloudProxyId id2)
        {
            return OperatorEqual(id1, id2);
        }

        public static bool operator !=(CloudProxyId id1, CloudProxyId id2)
        {
            return OperatorNotEqual(id1, id2);
        }

        /// <summary>
        /// Overridden together with Equals; hashing is left to the base class.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
