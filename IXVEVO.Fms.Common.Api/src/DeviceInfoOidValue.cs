namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One key/value pair of DeviceInfo.OidValueCollection, both held as text.
    /// </summary>
    public class DeviceInfoOidValue
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
