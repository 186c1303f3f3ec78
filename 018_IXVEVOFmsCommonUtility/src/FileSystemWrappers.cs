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

        bool DirectoryExists(string path);
    }

    public interface IDirectory
    {
        IEnumerable<string> EnumerateFiles(string path);

        void CreateDirectory(string path);
    }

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

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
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
