namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset OidType reads as Identification, the zero member.
    /// </summary>
    public enum DeviceOidOidType
    {
        Identification,
        Status,
        Supporting,
        Custom
    }
}
