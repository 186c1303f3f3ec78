namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>
    /// IZipFile over System.IO.Compression. Extracting overwrites files of the same name, so a
    /// firmware downloaded again replaces the cached copy.
    /// </summary>
    public class ZipFileWrapper : IZipFile
    {
        public IEnumerable<string> Contents(string path)
        {
            using (var archive = ZipFile.OpenRead(path))
            {
                // Entries with an empty Name are directories and are skipped; returned paths keep
                // their folders.
                return archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).Select(e => e.FullName).ToList();
            }
        }

        public void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            using (var archive = ZipFile.OpenRead(sourceArchiveFileName))
            {
                foreach (var entry in archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
                {
                    string target = Path.Combine(destinationDirectoryName, entry.FullName);
                    // Creates the entry's folders first, since ExtractToFile doesn't create them.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
