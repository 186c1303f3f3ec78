using System;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// The cloud's id of a device.
    /// </summary>
    public class DeviceId : FmsId
    {
        public DeviceId()
        {
        }

        public DeviceId(int id)
            : base(id)
        {
        }

        public override bool Equals(Object obj)
        {
            return this == obj as DeviceId;
        }

        public static bool operator ==(DeviceId id1, DeviceId id2)
        {
            return OperatorEqual(id1, id2);
        }

        public static bool operator !=(DeviceId id1, DeviceId id2)
        {
            return OperatorNotEqual(id1, id2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
