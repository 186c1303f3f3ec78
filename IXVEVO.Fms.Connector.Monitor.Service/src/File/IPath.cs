namespace IXVEVO.Fms.Connector.Monitor.File
{
    public interface IPath
    {
        string Combine(string path1, string path2);

        /// <summary>
        /// Three-part Combine; the separator character is exposed separately.
        /// </summary>
        string Combine(string path1, string path2, string path3);

        char DirectorySeparatorChar { get; }
    }
}
