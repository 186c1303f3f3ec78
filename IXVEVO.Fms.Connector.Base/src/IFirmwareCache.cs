/*
 * Manages cached firmware images by file name: existence checks, renaming, asynchronous
 * registration with a size and a cancellation token, removal, locking and name mapping.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IFirmwareCache
    {
        bool ImageExists(string imageFileName);

        bool ImageFileExists(string imageFileName);

        bool ChangeImageFilename(string imageFileName, string newImageFileName);

        Task<bool> RegisterImage(string imageFileName, long size, CancellationToken cancelToken);

        bool RemoveImage(string imageFileName);

        bool LockImage(string imageFileName);

        bool UnlockImage(string imageFileName);

        string FileNameForImage(string imageFileName);

        /// <summary>
        /// Takes no image name, unlike LockImage and UnlockImage.
        /// </summary>
        bool IsImageLocked { get; }
    }
}
