namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A plug-in run's progress or result, put to the work's plug-ins update URI (or handed back across the plug-in's
    /// AppDomain to the synchronous caller).
    /// </summary>
    [System.Serializable]
    public class PluginsUpdateInfo
    {
        public PluginsUpdateInfoStatus Status { get; set; }

        public PluginsUpdateInfoReason Reason { get; set; }

        public string InstructionType { get; set; }

        public int PercentComplete { get; set; }

        public int WorkId { get; set; }

        public int PluginsSettingId { get; set; }

        public object PluginsResultContent { get; set; }
    }
}
