// Stand-in for Microsoft.Owin.StaticFiles (FileServerOptions, StaticFileOptions and the file server middleware; the
// Microsoft.Owin.StaticFiles library, which no registry serves that these parts can take). GET and HEAD of a file whose
// extension has a content type are served; a directory gets its default file; anything else goes on down the pipeline.
namespace Microsoft.Owin.StaticFiles
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using Microsoft.Owin.FileSystems;
    using Microsoft.Owin.StaticFiles.ContentTypes;

    public class FileServerOptions
    {
        public IFileSystem FileSystem { get; set; }

        public StaticFileOptions StaticFileOptions { get; } = new StaticFileOptions();
    }

    public class StaticFileOptions
    {
        public IContentTypeProvider ContentTypeProvider { get; set; } = new FileExtensionContentTypeProvider();
    }

    internal class FileServerMiddleware
    {
        private static readonly string[] DefaultFileNames = { "default.htm", "default.html", "index.htm", "index.html" };

        private readonly FileServerOptions options;

        public FileServerMiddleware(FileServerOptions options)
        {
            this.options = options;
        }

        public Task Invoke(IOwinContext context, Func<Task> next)
        {
            var request = context.Request;
            bool isHead = request.Method == "HEAD";
            if (request.Method != "GET" && !isHead)
            {
                return next();
            }

            var fileSystem = this.options.FileSystem;
            string path = request.Path;
            if (fileSystem.TryGetDirectoryContents(path, out IEnumerable<IFileInfo> ignored))
            {
                string directory = path.EndsWith("/", StringComparison.Ordinal) ? path : path + "/";
                foreach (var name in DefaultFileNames)
                {
                    if (fileSystem.TryGetFileInfo(directory + name, out IFileInfo ignoredFile))
                    {
                        if (directory != path)
                        {
                            context.Response.StatusCode = 301;
                            context.Response.Headers["Location"] = new[] { directory + request.QueryString };
                            return Task.CompletedTask;
                        }

                        path = directory + name;
                        break;
                    }
                }
            }

            if (!fileSystem.TryGetFileInfo(path, out IFileInfo file) || file.IsDirectory
                || !this.options.StaticFileOptions.ContentTypeProvider.TryGetContentType(path, out string contentType))
            {
                return next();
            }

            // No ETag, If-Modified-Since (304) or Range handling here, unlike
            // Microsoft.Owin.StaticFiles, which answers those.
            context.Response.StatusCode = 200;
            context.Response.Headers["Content-Type"] = new[] { contentType };
            context.Response.Headers["Content-Length"] = new[] { file.Length.ToString(CultureInfo.InvariantCulture) };
            context.Response.Headers["Last-Modified"] = new[] { file.LastModified.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture) };
            return isHead ? Task.CompletedTask : CopyAsync(file, context.Response);
        }

        private static async Task CopyAsync(IFileInfo file, IOwinResponse response)
        {
            using (var stream = file.CreateReadStream())
            {
                await stream.CopyToAsync(response.Body);
            }
        }
    }
}
