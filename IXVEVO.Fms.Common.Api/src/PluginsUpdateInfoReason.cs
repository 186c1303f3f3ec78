namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// An unset reason reads as Other, the zero member.
    /// </summary>
    public enum PluginsUpdateInfoReason
    {
        Other,
        InProgress,
        FindManifestFromServer,
        InvalidManifestFromServer,
        MissingPrimaryPlugin,
        DownloadFailed,
        FinishedDownloading,
        BadCodeSigning,
        ComposerError,
        PluginError,
        NetworkError
    }
}
