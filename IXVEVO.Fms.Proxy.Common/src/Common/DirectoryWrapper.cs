namespace IXVEVO.Fms.Proxy.Common
{
    using System.IO;

    /// <summary>
    /// The file system's directories behind IDirectory.
    /// </summary>
    public class DirectoryWrapper : IDirectory
    {
        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }
    }
}
