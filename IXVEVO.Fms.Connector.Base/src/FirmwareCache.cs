using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Tracks firmware images stored in one directory, with a size budget and per-image reference
    /// counts. Keys are file names without directory or extension.
    /// </summary>
    public class FirmwareCache : IFirmwareCache
    {
        private const int CACHE_SIZE_GB_DEFAULT = 5;
        /// <summary>
        /// Decimal gigabytes: the default of 5 becomes 5,000,000,000 bytes.
        /// </summary>
        public const long GigabyteMultiplier = 1000000000L;
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(FirmwareCache));
        private readonly string cacheDirectory;
        private readonly CachedImageList cachedImages = new CachedImageList();
        private readonly IConfigFile configFile;

        /// <summary>
        /// The lock is static, so all instances share it, even though each instance has its own
        /// image list.
        /// </summary>
        private static readonly object lockObj = new object();
        internal TimeSpan retryDelay = TimeSpan.FromSeconds(5);

        public FirmwareCache(IConfigFile configFile)
        {
            Guard.ArgumentNotNull(configFile, "configFile");

            this.configFile = configFile;

            cacheDirectory = DirectoryFinder.GetDynamicFirmwareCacheDirectory();

            // delete leftover cache items
            foreach (var dir in Directory.GetFiles(cacheDirectory))
            {
                try
                {
                    File.Delete(dir);
                }
                catch (Exception e)
                {
                    tracer.InfoMsg("Cannot remove firmware cache file {0}", e, dir);
                }
            }
        }
        /// <summary>
        /// Returns true if the spcified image has been cached
        /// </summary>
        /// <param name="imageFileName"></param>
        /// <returns></returns>
        public bool ImageExists(string imageFileName)
        {
            var exists = false;
            var imageName = ImageNameFromFileName(imageFileName);
            lock (lockObj)
            {
                exists = cachedImages.ContainsKey(imageName);
            }
            return exists;
        }

        /// <summary>
        /// Returns true if the image exists and the file exists, too.
        /// </summary>
        /// <param name="imageFileName"></param>
        public bool ImageFileExists(string imageFileName)
        {
            var imageName = ImageNameFromFileName(imageFileName);
            lock (lockObj)
            {
                CachedImageInfo result;
                if (cachedImages.ContainsKey(imageName) && cachedImages.TryGetValue(imageName, out result))
                {
                    return File.Exists(result.ImageFileName);
                }
            }
            return false;
        }

        /// <summary>
        /// Get the path and file name of a file for the specified image.
        /// </summary>
        public string FileNameForImage(string imageFileName)
        {
            if (imageFileName != null)
            {
                string imageName = ImageNameFromFileName(imageFileName);
                lock (lockObj)
                {
                    // An unregistered name still yields a path in the cache directory, so a
                    // non-null result does not mean the image is cached. Only null input returns
                    // null.
                    if (cachedImages.ContainsKey(imageName))
                    {
                        CachedImageInfo result;
                        if (cachedImages.TryGetValue(imageName, out result))
                        {
                            return result.ImageFileName;
                        }
                    } else
                    {
                        // We don't have it in our collection, so just append the filename portion of our imageFileName
                        // This is most likely the case after the fw pkg download has completed, but before the image
                        // has been unpacked and registered.                        
                        imageName = Path.GetFileName(imageFileName);
                        return AppendFileNameToDirectory(imageName);
                    }
                }
            }
            return null;
        }

        public bool ChangeImageFilename(string imageFileName, string newImageFileName)
        {
            var imageName = ImageNameFromFileName(imageFileName);
            // Only the file name part is kept, so the new path always points into the cache
            // directory. The key stays the old image name and no file is moved.
            var newFilename = AppendFileNameToDirectory(Path.GetFileName(newImageFileName));

            lock (lockObj)
            {
                CachedImageInfo result;
                if (cachedImages.ContainsKey(imageName) && cachedImages.TryGetValue(imageName, out result))
                {
                    result.ImageFileName = newFilename;

                    tracer.InfoMsg("Changed file path for image {0} to {1}", null, imageName, newFilename);

                    return true;
                }
            }
            return false;
        }

        internal ICollection<CachedImageInfo> RegisteredImages
        {
            get
            {
                return cachedImages.Values;
            }
        }

        /// <summary>
        /// Adds a firmware pkg to the cache.
        /// </summary>
        /// <param name="imageFileName">The name or path and file name of the image file.</param>// 
        /// <param name="size">The size of the file</param>
        /// <param name="cancelToken"></param>
        public async Task<bool> RegisterImage(string imageFileName, long size, CancellationToken cancelToken)
        {
            var imageName = ImageNameFromFileName(imageFileName);
            // Example: "/dl/fw.bin" gives the key "fw" and the stored path cacheDirectory/fw.bin.
            // "fw.bin" and "fw.zip" share the key "fw".
            imageFileName = Path.GetFileName(imageFileName);

            bool retval;
            lock (lockObj)
            {
                // A name that is already registered returns true without any size check or new
                // entry.
                if (cachedImages.ContainsKey(imageName))
                {
                    return true;
                }
            }

            // Example with the 5 GB default: 3 GB cached plus a 2.5 GB request forces evictions.
            // When nothing can be evicted, the loop waits and retries with no limit, so a request
            // larger than the whole budget ends only through cancellation. Task.Delay throws on
            // cancellation, and that exception propagates to the caller.
            while (Size + size > CacheSizeInBytes)
            {
                tracer.DebugMsg("Cache full.  Cleaning up unused images to make room.");

                if (!RemoveLargestUnusedImage())
                {
                    // that didn't work.  There are no free slots.  we are going to have to wait for some to free up
                    await Task.Delay(retryDelay, cancelToken);
                }
            }

            lock (lockObj)
            {
                // TryAdd returns false if another caller registered the same name after the check
                // above.
                retval = cachedImages.TryAdd(imageName, new CachedImageInfo(AppendFileNameToDirectory(imageFileName), size));
            }

            if (retval)
                tracer.DebugMsg("Successfully Registered Firmware image: {0}", null, imageName);
            else
                tracer.WarningMsg("Could not Register Firmware image: {0}", null, imageName);
            return retval;
        }

        /// <summary>
        /// Increments the refrence count so this firmware will not be cleaned up
        /// </summary>
        /// <param name="imageFileName">The name or path and file name of the image file.</param>
        /// <returns></returns>
        public bool LockImage(string imageFileName)
        {            
            string imageName = ImageNameFromFileName(imageFileName);

            lock (lockObj)
            {
                CachedImageInfo refCount;
                // A missing key leaves refCount null, so unknown images return false.
                cachedImages.TryGetValue(imageName, out refCount);
                if (refCount != null)
                {
                    refCount.RefCount++;
                    tracer.InfoMsg("Locked Firmware image: {0}", null, imageName);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decrements the refrence count so this firmware may be cleaned up later.
        /// </summary>
        /// <param name="imageFileName">The name or path and file name of the image file.</param>
        /// <returns></returns>
        public bool UnlockImage(string imageFileName)
        {
            string imageName = ImageNameFromFileName(imageFileName);

            lock (lockObj)
            {
                CachedImageInfo refCount;
                cachedImages.TryGetValue(imageName, out refCount);
                if (refCount != null)
                {
                    refCount.RefCount--;
                    // RefCount is clamped at zero because eviction picks only images whose count
                    // is exactly 0. A negative count would keep the image from ever being evicted.
                    if (refCount.RefCount < 0) refCount.RefCount = 0;

                    tracer.InfoMsg("Unlocked Firmware image: {0}", null, imageName);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if one or more images are currently locked in the cache
        /// </summary>
        public bool IsImageLocked
        {
            get
            {
                lock (lockObj)
                {
                    foreach (var key in cachedImages.Keys)
                    {
                        if (cachedImages.GetImageInfo(key).RefCount > 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The image file name can specify a directory or even directory and a file with an extension
        /// This function returns the base filename without any directory or extension included.
        /// </summary>
        internal static string ImageNameFromFileName(string imageFileName)
        {
            // Only the last extension is removed: "/fw/pkg.tar.gz" gives "pkg.tar".
            var filename = Path.GetFileNameWithoutExtension(imageFileName);
            return filename;
        }

        private string AppendFileNameToDirectory(string fileName)
        {
            Guard.ArgumentNotNullOrEmpty(cacheDirectory, "cacheDirectory");
            return Path.Combine(cacheDirectory, fileName);
        }

        /// <summary>
        /// Removes the firmware package from the cache and deletes the file on disk.
        /// </summary>
        /// <param name="imageFileName">The name or path and file name of the image file.</param>
        /// <returns>Returns false if the image was not in the cache</returns>
        public bool RemoveImage(string imageFileName)
        {
            var retval = false;
            var imageName = ImageNameFromFileName(imageFileName);

            lock (lockObj)
            {
                if(cachedImages.ContainsKey(imageName))
                {
                    tracer.DebugMsg("Cleaning up fw image: {0}", null, imageFileName);

                    CachedImageInfo info;
                    // The entry is gone even when the delete below fails, so the file can stay on
                    // disk while no longer counting toward Size.
                    retval = cachedImages.TryRemove(imageName, out info);
                    if(retval && File.Exists(info.ImageFileName))
                    {
                        try
                        {
                            File.Delete(info.ImageFileName);
                        }
                        catch (Exception e)
                        {
                            tracer.InfoMsg("Exception while removing cached image: {0}", e, info.ImageFileName);
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Try to remove the largest image from the cache that that isn't being used. (Ref count == 0)
        /// </summary>
        /// <returns></returns>
        internal bool RemoveLargestUnusedImage()
        {
            bool retVal;
            try
            {
                lock (lockObj)
                {
                    // Sort images descending and grab the first one that has a refcount==0
                    var unusedImage = cachedImages.OrderByDescending().First(pair2 => pair2.Value.RefCount == 0);
                    retVal = RemoveImage(unusedImage.Key);
                }
            }
            catch (InvalidOperationException)
            {
                tracer.InfoMsg("No unlocked images to remove.");
                retVal = false;
            }
            return retVal;
        }

        private long CacheSizeInBytes
        {
            get
            {
                long cacheSizeInGB;
                // The config is reread on every access. Unparseable values fall back to 5, and
                // anything below 5 is raised to 5, so the budget is never under 5,000,000,000
                // bytes. For example, "20" gives 20,000,000,000.
                if(!Int64.TryParse(configFile.GetConfigItem("FirmwareImageCacheSizeInGB", CACHE_SIZE_GB_DEFAULT.ToString(CultureInfo.CurrentCulture), true), out cacheSizeInGB))
                {
                    cacheSizeInGB = CACHE_SIZE_GB_DEFAULT;
                }

                if (cacheSizeInGB < CACHE_SIZE_GB_DEFAULT)
                   cacheSizeInGB = CACHE_SIZE_GB_DEFAULT;

                cacheSizeInGB *= GigabyteMultiplier;
                return cacheSizeInGB;
            }
        }

        private long Size
        {
            get
            {
                lock (lockObj)
                {
                    // Locked images count too. The sum is recalculated on each pass of the
                    // eviction loop in RegisterImage.
                    return cachedImages.Values.Sum(image => image.Size);
                }
            }
        }
    }
}
