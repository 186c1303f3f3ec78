namespace IXVEVO.Fms.Connector.Base {
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Newtonsoft.Json;

    /// <summary>
    /// Thread-safe list of cached images that wraps a concurrent
    /// dictionary and exposes a dictionary-like interface.
    /// </summary>
    internal class CachedImageList {
        /// <summary>
        /// Dictionary of cached images.
        /// Keyed by normalized file name (no underscores) and file extension.
        /// Value includes reference count plus number of bytes this file occupies.
        /// </summary>
        private readonly ConcurrentDictionary<string, CachedImageInfo> cachedImages;

        /// <summary>
        /// Concurrent dictionary constructor.
        /// </summary>
        public CachedImageList() {
            // Default concurrency and capacity; the individual calls are thread-safe, but
            // sequences of them are not atomic.
            cachedImages = new ConcurrentDictionary<string, CachedImageInfo>();
        }

        /// <summary>
        /// needed method
        /// </summary>
        /// <param name="imageName">key</param>
        /// <param name="imageInfo">entry</param>
        /// <returns>success or failure</returns>
        public bool TryAdd(string imageName, CachedImageInfo imageInfo) {
            // Names differing only in underscores map to one key, so "a_b.img" and "ab.img"
            // collide and the second add fails.
            string name = ParseImageName(imageName);

            return cachedImages.TryAdd(name, imageInfo);
        }

        /// <summary>
        /// needed method
        /// </summary>
        /// <param name="imageName">key</param>
        /// <param name="imageInfo">the entry</param>
        /// <returns>success or failure</returns>
        public bool TryRemove(string imageName, out CachedImageInfo imageInfo) {
            string name = ParseImageName(imageName);

            return cachedImages.TryRemove(name, out imageInfo);
        }

        /// <summary>
        /// needed method
        /// </summary>
        /// <param name="imageName">the needed key</param>
        /// <returns>true if key is there</returns>
        public bool ContainsKey(string imageName) {
            string name = ParseImageName(imageName);

            return cachedImages.ContainsKey(name);
        }

        /// <summary>
        /// needed method
        /// </summary>
        /// <param name="imageName">the key</param>
        /// <param name="imageInfo">the entry</param>
        /// <returns>true if found</returns>
        public bool TryGetValue(string imageName, out CachedImageInfo imageInfo) {
            string name = ParseImageName(imageName);

            return cachedImages.TryGetValue(name, out imageInfo);
        }

        /// <summary>
        /// Returns a specific image info cache object, if found.
        /// </summary>
        /// <param name="key">Key to match things up.</param>
        /// <returns>The data needed.</returns>
        public CachedImageInfo GetImageInfo(string key) {
            // Unlike the Try methods, the key is not normalized here and a missing key throws
            // KeyNotFoundException; pass a key taken from Keys.
            return cachedImages[key];
        }

        /// <summary>
        /// List of keys.
        /// </summary>
        public System.Collections.Generic.ICollection<string> Keys {
            // Keys are the normalized names, without underscores.
            get { return cachedImages.Keys; }
        }

        /// <summary>
        /// Collection of values.
        /// </summary>
        public System.Collections.Generic.ICollection<CachedImageInfo> Values {
            get { return cachedImages.Values; }
        }

        /// <summary>
        /// Sort by size in descending order.
        /// </summary>
        /// <returns>Sorted range removing old items.</returns>
        public System.Linq.IOrderedEnumerable<System.Collections.Generic.KeyValuePair<string, CachedImageInfo>> OrderByDescending() {
            // Largest files first; works on a snapshot of the dictionary, so later changes are not
            // reflected.
            return cachedImages.OrderByDescending(pair1 => pair1.Value.Size);
        }

        /// <summary>
        /// Removes underscores from the image name.
        /// </summary>
        /// <param name="imageName">The file name to normalize.</param>
        /// <returns>Normalized image name string.</returns>
        private static string ParseImageName(string imageName) {
            // A null name throws ArgumentNullException, so every lookup method rejects null.
            return Regex.Replace(imageName, "_", string.Empty);
        }
    }
}
