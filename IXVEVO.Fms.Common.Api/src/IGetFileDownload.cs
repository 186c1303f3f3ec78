namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A source of plug-in files to download; the code names the interface (IServerRestComm, IFileCache) and calls no
    /// member of it.
    /// </summary>
    public interface IGetFileDownload
    {
    }
}
