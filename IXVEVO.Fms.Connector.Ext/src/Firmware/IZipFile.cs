namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads a downloaded firmware archive.
    /// </summary>
    public interface IZipFile
    {
        /// <summary>
        /// The names of the files in the archive.
        /// </summary>
        IEnumerable<string> Contents(string path);

        void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName);
    }
}
