namespace IXVEVO.Fms.Connector.Ext.Firmware
{
    using IXVEVO.Fms.Common.Api.Proxy.Firmware;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;
    using System;
    using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Firmware download
    /// </summary>
    public class FirmwareDownload : IFirmwareDownload
    {
        /// <summary>
        /// The static logger for the class
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(FirmwareDownload));

        /// <summary>
        /// Creation dictionary for creating firmware images.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<FirmwareImageInfo>> imageDictionary = new ConcurrentDictionary<string, TaskCompletionSource<FirmwareImageInfo>>();

        /// <summary>
        /// The firmware cache
        /// </summary>
        private readonly IFirmwareCache firmwareCache;

        /// <summary>
        /// The zip utility
        /// </summary>
        private readonly IZipFile zipFile;

        /// <summary>
        /// The cloud proxy information
        /// </summary>
		private readonly ICloudProxyInfo cloudProxyInfo;

        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object lockObj = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="FirmwareDownload" /> class.
		/// </summary>
		/// <param name="firmwareCache">The firmware cache.</param>
		/// <exception cref="System.ArgumentNullException">
		/// Thrown when a null argument is passed
		/// </exception>
		public FirmwareDownload(IFirmwareCache firmwareCache, ICloudProxyInfo cloudProxyInfo, IZipFile zipFile)
        {
            // All three collaborators are required, so a null one fails here rather than on the
            // first download.
            Guard.ArgumentNotNull(firmwareCache, "firmwareCache");
			Guard.ArgumentNotNull(cloudProxyInfo, "cloudProxyInfo");
			Guard.ArgumentNotNull(zipFile, "zipFile");

			this.firmwareCache = firmwareCache;
			this.cloudProxyInfo = cloudProxyInfo;
			this.zipFile = zipFile;
        }

        /// <summary>
        /// Downloads the firmware image asynchronous.
        /// </summary>
        /// <param name="firmwareImageInfo">The firmware image information.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns>
        /// The firmware image information
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a null argument is passed
        /// </exception>
        public TaskCompletionSource<FirmwareImageInfo> DownloadFirmwareImageAsync(FirmwareImageInfo firmwareImageInfo, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(firmwareImageInfo, "firmwareImageInfo");
            Tracer.InfoMsg("Downloading firmware image.");

			TaskCompletionSource<FirmwareImageInfo> downloadTaskCompletion;
			bool inDictionary = false;

			// Lock critical section
			lock (lockObj)
			{	
				// The check, the cache lookup and the add run under one static lock. Concurrent
				// requests for the same ImageFileName, from any instance, therefore start at most
				// one download and all get the same TaskCompletionSource.
				inDictionary = imageDictionary.ContainsKey(firmwareImageInfo.ImageFileName);
				if (inDictionary)
				{
					Tracer.DebugMsg("In progress {0}.", null, firmwareImageInfo.ImageFileName);
					downloadTaskCompletion = imageDictionary[firmwareImageInfo.ImageFileName];
				}
				else if (firmwareCache.ImageFileExists(firmwareImageInfo.ImageFileName))
				{
					// The file is already cached, so the result is set at once and imageDictionary
					// is left untouched. The result is null when the cached file's PJL header
					// cannot be parsed, and the work handler treats null as a download failure.
					var imageFilename = firmwareCache.FileNameForImage(firmwareImageInfo.ImageFileName);
					Tracer.DebugMsg("Image file exists {0}.", null, firmwareImageInfo.ImageFileName);
					downloadTaskCompletion = new TaskCompletionSource<FirmwareImageInfo>();
					downloadTaskCompletion.SetResult(GetImageInfo(imageFilename, new Uri(imageFilename)));
					return downloadTaskCompletion;
				}
				else
				{
					Tracer.DebugMsg("Image file does not exist and not in progress {0}.", null, firmwareImageInfo.ImageFileName);
					downloadTaskCompletion = new TaskCompletionSource<FirmwareImageInfo>();
					// The entry is added before the lock is released, so a request arriving during
					// the download finds it at the check above.
					imageDictionary.TryAdd(firmwareImageInfo.ImageFileName, downloadTaskCompletion);
				}
			}

			// Execute if in dictionary
			if (inDictionary)
            {
                Tracer.DebugMsg ("DownloadFirmwareImage - Returning value from ImageDictionary");
                return downloadTaskCompletion;
            }
			// Execute if cache needs to be created
			else
			{
				using (WebClient client = new WebClient())
				{
					client.Proxy = cloudProxyInfo.WebProxy;
					// Cancelling the token cancels the WebClient download. The registration is
					// disposed once the download completes.
					CancellationTokenRegistration registration = cancelToken.Register(() => { client?.CancelAsync(); });
					client.DownloadFileCompleted += (sender, args) => registration.Dispose();
					{
						try
						{
							// The completion handler is attached before the download starts, so no
							// completion can be missed.
							client.DownloadFileCompleted += DownloadCompletedEventHandler;
							Tracer.DebugMsg("DownloadFirmwareImage - Start Downloading File");
							Tracer.DebugMsg("firmwareImageInfo = " + firmwareImageInfo);
							Tracer.DebugMsg("firmwareImageInfo.SourceUrlString = " + firmwareImageInfo.SourceUrl);
							Tracer.DebugMsg("cacheFilename = " + firmwareImageInfo.ImageFileName);
							// firmwareImageInfo is passed as the user state, and the completion
							// handler uses it to find the entry in imageDictionary.
							// DownloadFileAsync returns once the transfer has started, so the task
							// is completed later by the handler, not here.
							client.DownloadFileAsync(new Uri(firmwareImageInfo.SourceUrl), firmwareCache.FileNameForImage(firmwareImageInfo.ImageFileName), firmwareImageInfo);
							Tracer.DebugMsg("Firmware image downloaded.");
						}
						catch (Exception ex)
						{
							Tracer.InfoMsg("DownloadFirmwareImage - Unexpected Exception: " + ex);
							client.DownloadFileCompleted -= DownloadCompletedEventHandler;
							// The entry is removed before the task is faulted. A later request for
							// the same file then starts a new download instead of getting this
							// failure.
							imageDictionary.TryRemove(firmwareImageInfo.ImageFileName, out downloadTaskCompletion);
							downloadTaskCompletion.TrySetException(ex);
						}
					}
				}
			}

			return downloadTaskCompletion;
        }

        /// <summary>
        /// Event handler for when a firmware package is done downloading.
        /// </summary>
        /// <param name="s">The sender.</param>
        /// <param name="e">The event arguements.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a null argument is passed
        /// </exception>
        private void DownloadCompletedEventHandler(object s, AsyncCompletedEventArgs e)
        {
            Tracer.DebugMsg("FirmwareDownload - DownloadCompletedEvent for FW Upgrade triggered...");

            Guard.ArgumentNotNull(s, "s");
            Guard.ArgumentNotNull(e, "e");
            Guard.ArgumentNotNull(e.UserState, "e.UserState");

            WebClient wc = (WebClient)s;
            // The handler detaches itself so it runs only once for this client.
            wc.DownloadFileCompleted -= DownloadCompletedEventHandler;

            if (e.UserState is FirmwareImageInfo firmwareImageInfo)
            {
				// Only an entry still in imageDictionary is completed. If it has already been
				// removed, the event is ignored.
				if (imageDictionary.TryGetValue(firmwareImageInfo.ImageFileName, out TaskCompletionSource<FirmwareImageInfo> downloadCompletionTask))
				{
					if (e.Cancelled)
					{
						downloadCompletionTask.TrySetCanceled();
					}

					if (e.Error != null)
					{
						downloadCompletionTask.TrySetException(e.Error);
					}
					else
					{
						var imageFilename = firmwareCache.FileNameForImage(firmwareImageInfo.ImageFileName);
						// A blank cache path faults the task instead of building image info from
						// an empty path.
						if (string.IsNullOrWhiteSpace(imageFilename))
						{
							downloadCompletionTask.TrySetException(new ArgumentException("Invalid cacheFilename", firmwareImageInfo.ImageFileName));
							return;
						}

						// Store the original file name for later
						string key = firmwareImageInfo.ImageFileName;

						// Check to see if we need to unzip file...
						if (imageFilename.ToLowerInvariant().EndsWith(".zip", StringComparison.Ordinal))
						{
							var zipReference = imageFilename;
							try
							{
								var extractDirectory = DirectoryFinder.GetDynamicFirmwareCacheDirectory();
								var contents = zipFile.Contents(imageFilename);
								// Entries ending in .txt are ignored. Extraction and renaming
								// happen only when exactly one other entry remains. With zero or
								// several such entries, imageFilename stays the .zip path and
								// processing continues with it.
								var fileNames = contents.Where(x => !x.EndsWith(".txt", StringComparison.OrdinalIgnoreCase));
								if (fileNames.Count() == 1)
								{
									zipFile.ExtractToDirectory(imageFilename, extractDirectory);
									firmwareCache.ChangeImageFilename(key, fileNames.First());
									imageFilename = firmwareCache.FileNameForImage(imageFilename);
									// Try to clean up after ourselves
									if (File.Exists(zipReference))
									{
										// The archive is deleted only after extraction and the
										// cache rename have both succeeded.
										File.Delete(zipReference);
									}
								}
							}
							catch (Exception ex)
							{
								// An unzip failure is only logged, and processing continues with
								// the current imageFilename.
								Tracer.WarningMsg("Unzipping of image encountered an exception.", ex);
							}
						}

                        // Check to see if we need to create a PJL Wrapper for the .bdl firmware...
                        if (imageFilename.ToLowerInvariant().EndsWith(".bdl", StringComparison.Ordinal))
                        {
                            // A .bdl image, including one just extracted from a zip, gets a PJL
                            // wrapper, and the cache entry is renamed to the wrapped file.
                            Tracer.DebugMsg("Creating PJL Wrapper for {0}.", null, imageFilename);
                            try
                            {
                                imageFilename = PJLWrapper.CreatePJLWrapper(imageFilename, firmwareImageInfo);
                                firmwareCache.ChangeImageFilename(key, imageFilename);
                            }
                            catch (Exception ex)
                            {
                                // A wrapping failure faults the task and removes the entry, so a
                                // later request retries the whole download.
                                downloadCompletionTask.TrySetException(ex);
                                imageDictionary.TryRemove(key, out _);
                                return;
                            }
                        }
                        
						// Get image Info from local file
						FirmwareImageInfo imageInfo = GetImageInfo(imageFilename, new Uri(imageFilename));

						// Set the result
						Tracer.DebugMsg("Setting results for downloadTaskCompletion.");
						downloadCompletionTask.SetResult(imageInfo);
					}

					// Remove from the image dictionary 
					Tracer.DebugMsg("Removing {0} from imageDictionary.", null, firmwareImageInfo.ImageFileName);
					// Once the entry is removed, a later request for the same name is served by
					// the cache check instead of by this task.
					imageDictionary.TryRemove(firmwareImageInfo.ImageFileName, out downloadCompletionTask);
				}
            }
        }

        #region Helper Methods

        /// <summary>
        /// Gets the image information.
        /// </summary>
        /// <param name="originalFileName">The file name to store in the image information.</param>
        /// <param name="imageUri">The image URI.</param>
        /// <returns>
        /// The firmware image information
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a null argument is passed
        /// </exception>
        private static FirmwareImageInfo GetImageInfo(string originalFileName, Uri imageUri)
        {
			// Returns null when the file cannot be parsed or any exception is raised while reading
			// it, so callers must check for null rather than catch.
			Tracer.DebugMsg("Entering GetImageInfo with filename: " + imageUri);
            FirmwareImageInfo imageInfo = null;

            try
            {
                imageInfo = FirmwareImageInfoFromFilename(imageUri.LocalPath);

                if (imageInfo != null)
                {
                    // SourceUrl becomes the local file URI and ImageFileName the full local path,
                    // replacing the values that came with the request.
                    imageInfo.SourceUrl = imageUri.OriginalString;
                    imageInfo.ImageFileName = originalFileName;
                    return imageInfo;
                }

                Tracer.WarningMsg("Cannot create firmware image info for file: {0}", null, imageUri);
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Error when creating FW Image Info: {0}", ex);
            }

            Tracer.DebugMsg("Exiting GetImageInfo...");
            return imageInfo;
        }

        /// <summary>
        /// Creates a fw image info based on the devices fwimage info
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>
        /// A firmware image info
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when a null argument is passed
        /// </exception>
        private static FirmwareImageInfo FirmwareImageInfoFromFilename(string filename)
        {
            FirmwareImageInfo firmwareInfo;

            try
            {
                // Only ArgumentException and IOException are caught here. Other exceptions reach
                // GetImageInfo, which catches all of them.
                using (FileStream stream = File.OpenRead(filename))
                {
                    if (!PJLFirmwareParser.TryParseImage(stream, out firmwareInfo))
                    {
                        Tracer.ErrorMsg("Could not parse image from file: {0}", null, filename);
                    }
                }
            }
            catch (ArgumentException ae)
            {
                Tracer.ErrorMsg("FirmwareImageInfoFromFilename Error", ae);
                return null;
            }
            catch (IOException ioe)
            {
                Tracer.ErrorMsg("FirmwareImageInfoFromFilename Error", ioe);
                return null;
            }

            // firmwareInfo is null when the header lacks the required version or date code.
            return firmwareInfo;
        }
        #endregion
    }
}
