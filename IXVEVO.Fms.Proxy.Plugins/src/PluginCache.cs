namespace IXVEVO.Fms.Proxy.Plugins
{
    using Common;
    using IXVEVO.Fms.Common.Diagnostic;
    using DirectoryFinder = IXVEVO.Fms.Common.Utility.DirectoryFinder;
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Dynamic Cache directory maintenance.
    /// </summary>
    public class PluginCache : IPluginCache
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(PluginCache));
        private readonly string cacheDirectory = DirectoryFinder.GetDynamicCacheDirectory();
        private IConfigFile config;
        private IDirectoryInfoFactory directoryInfoFactory;
        private IDirectory directory;
        private IFile file;

        public PluginCache(IConfigFile config)
        {
            this.config = config;
            this.directoryInfoFactory = new DirectoryInfoFactory();
            this.directory = new DirectoryWrapper();
            this.file = new FileWrapper();
        }

        public PluginCache(IConfigFile config, IDirectoryInfoFactory directoryInfoFactory, IDirectory directory, IFile file)
            : this(config)
        {
            this.directoryInfoFactory = directoryInfoFactory;
            this.directory = directory;
            this.file = file;
        }

        /// <summary>
        /// Main Verify method for Cache Manager, check for size greater than config.MaxJaccCacheSize
        /// if true delete all files recursivley in cache
        /// if delete is successful return true, false otherwise
        /// </summary>
        /// <returns>bool</returns>
        public bool Verify()
        {
            // The limit is read as an invariant-culture integer in bytes, defaulting to
            // 160000000000 when the setting is absent; a non-numeric value makes long.Parse throw
            // out of Verify.
            long configCacheSize = long.Parse(this.config.GetConfigItem("MaxJaccCacheSize", "160000000000"), CultureInfo.InvariantCulture);
            // A null argument makes DirectorySize start at the cache directory root.
            long cacheSize = this.DirectorySize(null);
            // Reaching the limit exactly counts as over it, so a cache of exactly 160000000000
            // bytes is purged.
            if (cacheSize >= configCacheSize)
            {
                // Only files are deleted and the directory tree stays in place, so the size is
                // measured again afterwards because files that could not be deleted still count.
                this.RecursiveFileRemoval(this.cacheDirectory);
                if (this.DirectorySize(null) < configCacheSize)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // if we get this far we have not reduced our size to below maximum
            return false;
        }

        /// <summary>
        /// Recursivley go down directories calculating lengths of files, keep information on directory info
        /// </summary>
        /// <param name="cacheInfo">directory info object for recursion limits</param>
        /// <returns>size of directory heirarchy</returns>
        private long DirectorySize(IDirectoryInfo cacheInfo)
        {
            // Recursive calls always pass a subdirectory, so only the top-level call reaches this
            // branch.
            if (cacheInfo == null)
            {
                cacheInfo = this.directoryInfoFactory.Create(this.cacheDirectory);
            }

            long cacheSize = 0;
            foreach (IFileInfo fileInfo in cacheInfo.GetFiles())
            {
                cacheSize += fileInfo.Length;
            }

            foreach (IDirectoryInfo directoryInfo in cacheInfo.GetDirectories())
            {
                // Sizes add up over the whole tree, so a file nested three levels deep counts the
                // same as one at the root.
                cacheSize += this.DirectorySize(directoryInfo);
            }

            return cacheSize;
        }

        /// <summary>
        /// Recursivley remove all files in the directory passed in.  Attempts to
        /// delete a file that is in use will fail, and not abort the delete attempt
        /// though all other files will still be subjected to a delete attempt
        /// </summary>
        /// <param name="headDirectory">Starting point of file recursion</param>
        private void RecursiveFileRemoval(string headDirectory)
        {
            // add all the files in this current directory to the deletion list
            foreach (string file in this.directory.GetFiles(headDirectory))
            {
                // Each file has its own try block, so one locked or failing file is logged and the
                // remaining files and subdirectories are still attempted.
                try
                {
                    this.file.Delete(file);
                }
                catch (IOException ex)
                {
                    tracer.ErrorMsg("File in use when trying to delete during cache verification", ex);
                }
                catch (Exception ex)
                {
                    tracer.ErrorMsg("Unexpected exception", ex);
                }
            }

            // recursively delete the files in the sub-directories
            foreach (string directory in this.directory.GetDirectories(headDirectory))
            {
                // Files in the current directory are attempted before descending, and the
                // directories themselves are never removed.
                this.RecursiveFileRemoval(directory);
            }
        }
    }
}
