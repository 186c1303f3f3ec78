namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Sends a plug-in's progress or result to the plug-ins update URI of its work.
    /// </summary>
    public interface IPostPluginsResults
    {
        IXVEVO.Fms.Common.Http.IHttpWebResponseWrapper PutPluginsUpdateInfo(System.Uri uri, PluginsUpdateInfo pluginsUpdateInfo);
    }
}
