/*
 * IPath implementation that hands path joining and the directory separator straight to
 * System.IO.Path, so code written against IPath gets the platform's real path behaviour.
 */
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Connector.Monitor.File
{
    internal class PathWrapper : IPath
    {
        public string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }

        public string Combine(string path1, string path2, string path3)
        {
            return System.IO.Path.Combine(path1, path2, path3);
        }

        public char DirectorySeparatorChar
        {
            get
            {
                return System.IO.Path.DirectorySeparatorChar;
            }
        }
    }
}
