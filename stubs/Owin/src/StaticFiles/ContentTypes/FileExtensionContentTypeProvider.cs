// Stand-in for Microsoft.Owin.StaticFiles.ContentTypes (the Microsoft.Owin.StaticFiles library, which no registry
// serves that these parts can take): the content type of a path by its extension, from Mappings.
namespace Microsoft.Owin.StaticFiles.ContentTypes
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public interface IContentTypeProvider
    {
        bool TryGetContentType(string subpath, out string contentType);
    }

    public class FileExtensionContentTypeProvider : IContentTypeProvider
    {
        // Common web types; ".json" is not among them, the callers add it.
        public IDictionary<string, string> Mappings { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".map", "text/plain" },
            { ".txt", "text/plain" },
            { ".xml", "text/xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".woff", "application/font-woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "application/octet-stream" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/x-zip-compressed" },
        };

        public bool TryGetContentType(string subpath, out string contentType)
        {
            string extension = Path.GetExtension(subpath);
            contentType = null;
            return !string.IsNullOrEmpty(extension) && this.Mappings.TryGetValue(extension, out contentType);
        }
    }
}
