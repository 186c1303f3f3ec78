namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A device's answer sent to the cloud (a list of them is documented by the local API).
    /// </summary>
    public class DeviceResponse
    {
    }
}
