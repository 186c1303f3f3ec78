namespace IXVEVO.Fms.Common.Api.Proxy
{
    public class IPRangeDiscoveryRange
    {
        /// <summary>
        /// Both ends are plain text and are not checked here for format or order.
        /// </summary>
        public string StartIP { get; set; }

        public string EndIp { get; set; }
    }
}
