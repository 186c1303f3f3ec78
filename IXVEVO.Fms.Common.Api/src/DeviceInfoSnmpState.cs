namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>The discovery ticket's SNMP state, by its numeric value.</summary>
    public enum DeviceInfoSnmpState
    {
        Unknown,
        Enabled,
        Disabled
    }
}
