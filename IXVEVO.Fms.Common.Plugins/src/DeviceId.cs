namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// The cloud's id of a device.
    /// </summary>
    public class DeviceId : FmsId
    {
        public DeviceId(int id)
            : base(id)
        {
        }
    }
}
