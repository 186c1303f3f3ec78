namespace IXVEVO.Fms.Connector.Base {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    
    /// <summary>
    /// Use a design pattern to aid in unit testing and
    /// faking away difficult dependencies.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DirectoryInfoFactory : IDirectoryInfoFactory {
        /// <summary>
        /// Create a new wrapped DirectoryInfo.
        /// </summary>
        /// <param name="path">The path to the directory.</param>
        /// <returns>Interface around a DirectoryInfo</returns>
        public IDirectoryInfo Create(string path) {
            // Path is not checked here; DirectoryInfo validates it and the directory need not
            // exist.
            return new DirectoryInfoWrapper(path);
        }
    }

    /// <summary>
    /// Use a design pattern to aid in unit testing and
    /// faking away difficult dependencies.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DirectoryInfoWrapper :
        IDirectoryInfo {
        /// <summary>
        /// Internal DirectoryInfo class.
        /// </summary>
        private readonly DirectoryInfo internalDirectoryInfo;

        /// <summary>
        /// Constructor records the path needed for creation of
        /// the internal DirectoryInfo object.
        /// </summary>
        /// <param name="path">The path to make a DirectoryInfo object around.</param>
        public DirectoryInfoWrapper(string path) {
            internalDirectoryInfo = new DirectoryInfo(path);
        }

        /// <summary>
        /// Constructor records the path needed for creation of
        /// the internal DirectoryInfo object.
        /// </summary>
        /// <param name="info">Pre-existing directory information object.</param>
        public DirectoryInfoWrapper(DirectoryInfo info) {
            // Does not check info for null; a null fails only when GetFiles or GetDirectories is
            // called.
            internalDirectoryInfo = info;
        }

        /// <summary>
        /// Wrap the list of FileInfo objects in the directory.
        /// </summary>
        /// <returns>
        /// List of IFileInfo objects reflecting each FileInfo
        /// in the directory.
        /// </returns>
        public IList<IFileInfo> GetFiles() {
            // Throws if the directory does not exist; only immediate files are listed, not
            // subfolders.
            var data = internalDirectoryInfo.GetFiles();

            var ret = new List<IFileInfo>();
            // A new list is built on every call, so changing it does not touch the directory.
            Array.ForEach(data, a => ret.Add(new FileInfoWrapper(a)));

            return ret;
        }

        /// <summary>
        /// Wrap the list of DirectoryInfo objects in the directory.
        /// </summary>
        /// <returns>
        /// List of IDirectoryInfo objects reflecting each DirectoryInfo
        /// in the directory.
        /// </returns>
        public IList<IDirectoryInfo> GetDirectories() {
            // Immediate subdirectories only; each is wrapped so callers can recurse through the
            // same interface.
            var data = internalDirectoryInfo.GetDirectories();

            var ret = new List<IDirectoryInfo>();
            Array.ForEach(data, a => ret.Add(new DirectoryInfoWrapper(a)));

            return ret;
        }
    }
}
