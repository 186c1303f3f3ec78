namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Start is zero, so an unset operation reads as Start, not Cancel.
    /// </summary>
    public enum DiscoveryOperationType
    {
        Start,
        Cancel
    }
}
