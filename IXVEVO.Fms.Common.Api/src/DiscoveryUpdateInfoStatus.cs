namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset status reads as Running, the zero member.
    /// </summary>
    public enum DiscoveryUpdateInfoStatus
    {
        Running,
        Complete,
        Failed
    }
}
