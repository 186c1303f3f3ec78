/*
 * Serves web UI files from embedded resources by turning URL-style subpaths into dotted resource
 * names under the assembly's ".app" prefix, then delegating lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Owin.FileSystems;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.WebUI
{
    public class FileSystem : IFileSystem
    {
        private readonly string prefix;
        private readonly EmbeddedResourceFileSystem embeddedResourceFileSystem = new EmbeddedResourceFileSystem();
        public FileSystem()
        {
            prefix = Assembly.GetExecutingAssembly().GetName().Name + ".app";
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            Guard.ArgumentNotNullOrWhiteSpace(subpath, "subpath");

            // For assembly "A", subpath "/css/site.css" becomes "/A.app.css.site.css"; the leading
            // slash supplies the dot after "app".
            string resourcePath = "/" + prefix + subpath.Replace("/", ".");
            return this.embeddedResourceFileSystem.TryGetFileInfo(resourcePath, out fileInfo);
        }

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            // Unlike file lookup, the subpath is passed through unmapped.
            return this.embeddedResourceFileSystem.TryGetDirectoryContents(subpath, out contents);
        }
    }
}
