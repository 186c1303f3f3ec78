namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A discovery's progress and the devices found so far, put to the cloud's discovery updates URI.
    /// </summary>
    public class DiscoveryUpdateInfo
    {
        public int Id { get; set; }

        public DiscoveryUpdateInfoStatus Status { get; set; }

        public int PercentComplete { get; set; }

        public DeviceInfo[] Devices { get; set; }
    }
}
