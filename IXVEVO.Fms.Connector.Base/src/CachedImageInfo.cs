namespace IXVEVO.Fms.Connector.Base {
    using System.IO;

    /// <summary>
    /// Internal class for storing a cached image info including file name, reference count, and size.
    /// </summary>
    internal class CachedImageInfo {
        /// <summary>
        /// Private, unexposed file name.
        /// </summary>
        private string imageFileName;

        /// <summary>
        /// Constructor with things we need.
        /// </summary>
        /// <param name="imageFileName">File name to track.</param>
        /// <param name="size">Size of file, whenever we get it.</param>
        public CachedImageInfo(string imageFileName, long size) {
            // Set through the property, which reads the real length when the file exists; the size
            // assignment after it then overwrites that length with the passed value.
            ImageFileName = imageFileName;
            Size = size;

            // A new entry starts unreferenced; increments and decrements are not synchronized
            // here.
            RefCount = 0;
        }

        /// <summary>
        /// Normalized file name used to track unique objects.
        /// </summary>
        public string ImageFileName {
            get {
                return imageFileName;
            }
            set {
                imageFileName = value;

                // A missing file keeps the previous Size; an existing one replaces it with the
                // length on disk.
                if(File.Exists(value)) {
                    FileInfo info = new FileInfo(value);
                    Size = info.Length;
                }
            }
        }

        /// <summary>
        /// Size of a file in bytes.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Reference count so that we can temporarily hold off expiring images.
        /// </summary>
        public int RefCount { get; set; }
    }
}
