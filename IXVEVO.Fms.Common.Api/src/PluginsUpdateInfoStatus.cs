namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// No success member; an unset status reads as InProgress.
    /// </summary>
    public enum PluginsUpdateInfoStatus
    {
        InProgress,
        Error,
        Failed
    }
}
