namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A plug-in's state as sent to the cloud. Its members come in with the parts that fill them.
    /// </summary>
    public class PluginsUpdateInfo
    {
    }
}
