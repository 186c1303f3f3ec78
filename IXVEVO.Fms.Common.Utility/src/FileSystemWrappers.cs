using System.Collections.Generic;
using System.IO;

namespace IXVEVO.Fms.Common.Utility
{
    /// <summary>
    /// File access behind an interface, so callers can be given another file system.
    /// </summary>
    public interface IFile
    {
        bool Exists(string path);

        string ReadAllText(string path);

        string GetExtension(string path);

        string GetFileName(string path);

        string GetDirectoryName(string path);

        bool DirectoryExists(string path);

        void CreateDirectory(string path);

        void WriteAllText(string path, string contents);
    }

    /// <summary>
    /// Folder access behind an interface. EnumerateFiles lists only the files directly in the
    /// folder, not those in subfolders.
    /// </summary>
    public interface IDirectory
    {
        IEnumerable<string> EnumerateFiles(string path);

        void CreateDirectory(string path);
    }

    /// <summary>
    /// Passes each call straight to File, Path or Directory and has their behavior. ReadAllText
    /// throws for a missing file. WriteAllText replaces an existing file and needs its folder to
    /// exist.
    /// </summary>
    public class FileWrapper : IFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public string GetDirectoryName(string path)
        {
            // Gives null for a root path.
            return Path.GetDirectoryName(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(path);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }
    }

    public class DirectoryWrapper : IDirectory
    {
        public IEnumerable<string> EnumerateFiles(string path)
        {
            return Directory.EnumerateFiles(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
