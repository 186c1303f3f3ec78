// Stand-in for Microsoft.Owin.FileSystems (IFileSystem, IFileInfo, EmbeddedResourceFileSystem; the
// Microsoft.Owin.FileSystems library, which no registry serves that these parts can take). The embedded file system
// maps "/name" to the manifest resource "<baseNamespace>name" of an assembly and lists its resources for "/" only.
namespace Microsoft.Owin.FileSystems
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    public interface IFileSystem
    {
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);

        bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents);
    }

    public interface IFileInfo
    {
        long Length { get; }

        string PhysicalPath { get; }

        string Name { get; }

        DateTime LastModified { get; }

        bool IsDirectory { get; }

        Stream CreateReadStream();
    }

    public class EmbeddedResourceFileSystem : IFileSystem
    {
        private readonly Assembly assembly;
        private readonly string baseNamespace;
        private readonly DateTime lastModified;

        /// <summary>Serves the resources of the calling assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EmbeddedResourceFileSystem()
            : this(Assembly.GetCallingAssembly(), string.Empty)
        {
        }

        public EmbeddedResourceFileSystem(Assembly assembly, string baseNamespace)
        {
            this.assembly = assembly;
            this.baseNamespace = string.IsNullOrEmpty(baseNamespace) ? string.Empty : baseNamespace + ".";
            this.lastModified = string.IsNullOrEmpty(assembly.Location) ? DateTime.UtcNow : File.GetLastWriteTimeUtc(assembly.Location);
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            fileInfo = null;
            if (string.IsNullOrEmpty(subpath) || subpath[0] != '/')
            {
                return false;
            }

            string name = subpath.Substring(1);
            string resource = this.baseNamespace + name;
            using (var stream = this.assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return false;
                }

                fileInfo = new EmbeddedResourceFileInfo(this.assembly, resource, name, stream.Length, this.lastModified);
                return true;
            }
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            contents = null;
            if (subpath != "/")
            {
                return false;
            }

            var entries = new List<IFileInfo>();
            foreach (var resource in this.assembly.GetManifestResourceNames())
            {
                if (resource.StartsWith(this.baseNamespace, StringComparison.Ordinal))
                {
                    using (var stream = this.assembly.GetManifestResourceStream(resource))
                    {
                        entries.Add(new EmbeddedResourceFileInfo(this.assembly, resource, resource.Substring(this.baseNamespace.Length), stream.Length, this.lastModified));
                    }
                }
            }

            contents = entries;
            return true;
        }

        private class EmbeddedResourceFileInfo : IFileInfo
        {
            private readonly Assembly assembly;
            private readonly string resource;

            public EmbeddedResourceFileInfo(Assembly assembly, string resource, string name, long length, DateTime lastModified)
            {
                this.assembly = assembly;
                this.resource = resource;
                this.Name = name;
                this.Length = length;
                this.LastModified = lastModified;
            }

            public long Length { get; }

            public string PhysicalPath => null;

            public string Name { get; }

            public DateTime LastModified { get; }

            public bool IsDirectory => false;

            public Stream CreateReadStream()
            {
                return this.assembly.GetManifestResourceStream(this.resource);
            }
        }
    }
}
