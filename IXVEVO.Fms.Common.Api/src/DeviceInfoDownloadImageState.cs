namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>The discovery ticket's image download state, by its numeric value.</summary>
    public enum DeviceInfoDownloadImageState
    {
        NotStarted,
        InProgress,
        Complete,
        Failed
    }
}
