/*
 * Serves HTTP requests under /API/Mef. Each request body is deserialized from XML into a
 * MefResource, its fields are checked, and it is dispatched to Run (background thread, 202),
 * RunWait (synchronous, returns the captured PluginsUpdateInfo) or Cancel. A plugin not yet
 * registered is acquired first: the server manifest is read, the listed DLLs are downloaded into a
 * per-plugin folder, every file there must pass signature validation, and the primary plugin is
 * then registered with the plugin manager. Progress is posted through an IPostPluginsResults,
 * either to the resource's PluginsUpdateUri or into an in-memory collector for synchronous runs. A
 * static lock serialises plugin acquisition and the directory wipe done on construction.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.MefContract;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener;
using IXVEVO.Fms.Proxy.ServerComm;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;


namespace IXVEVO.Fms.Proxy.Plugins
{
    public sealed class PluginHandler : IHandler
   	{
        private readonly IServerRestComm serverRestComm;
        /// <summary>
        /// Holds the same object as serverRestComm, typed as IPostPluginsResults. It is the default
        /// target for status posts.
        /// </summary>
        private readonly IPostPluginsResults pluginsServerRestComm;
        private readonly IFileSignatureValidator fileSignatureValidator;
        private readonly IPluginCache pluginCache;
        private readonly string composedDirectory;
        private readonly string pluginsDirectory;
        private readonly IPluginManager pluginManager;
        
        /// <summary>
        /// Shared by all instances. Held both while checking for and acquiring a plugin and while
        /// wiping the directories, so the two never overlap.
        /// </summary>
        private static readonly Object classSync = new object();
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(PluginHandler));
        /// <summary>
        /// Static, so the wipe runs for the first constructor that succeeds. It stays false after a
        /// failed wipe, which lets the next constructor retry.
        /// </summary>
        private static Boolean isDirectoryClean = false;

        #region ctor

        public PluginHandler(IServerRestComm serverRestComm, IFileSignatureValidator fileSignatureValidator, IPluginManager pluginManager, IPluginCache pluginCache)
        {
            Guard.ArgumentNotNull(serverRestComm, "serverRestComm");
            Guard.ArgumentNotNull(fileSignatureValidator, "fileSignatureValidator");
            Guard.ArgumentNotNull(pluginManager, "pluginManager");
            Guard.ArgumentNotNull(pluginCache, "pluginCache");
            this.serverRestComm = serverRestComm;
            pluginsServerRestComm = serverRestComm;
            this.fileSignatureValidator = fileSignatureValidator;
            this.pluginManager = pluginManager;
            this.pluginCache = pluginCache;
            this.composedDirectory = DirectoryFinder.GetDynamicComposedDirectory();
            this.pluginsDirectory = DirectoryFinder.GetDynamicPluginsDirectory();
            ClearOutPluginsDirectory();
        }

        #endregion
		
		/// <summary>
        /// Decides whether this handler can handle the http request or not
        /// </summary>
        /// <param name="httpRequest">Incoming HttpRequest</param>
        /// <returns>true if url starts with /API/Mef, false otherwise</returns>
        public bool CanHandle(IHttpListenerRequestWrapper httpRequest)
        {
            if (httpRequest == null || httpRequest.Url == null)
            {
                return false;
            }
            // This is a plain prefix test, so any path and query starting with those characters in
            // any casing matches, e.g. "/api/mef/run?x=1".
            return httpRequest.Url.PathAndQuery.StartsWith("/API/Mef", StringComparison.CurrentCultureIgnoreCase);
        }
		
        /// <summary>
        /// Handles the message
        /// </summary>
        /// <param name="httpRequest">incoming request</param>
        /// <returns>result holding the status code and the xml response body</returns>
        public HttpHandlerResult Handle(IHttpListenerRequestWrapper httpRequest)
        {
            HttpHandlerResult handlerResult = null;

            // CanHandle is rechecked because Handle can be reached without the listener calling
            // CanHandle first.
            if (httpRequest == null || httpRequest.InputStream == null || !this.CanHandle(httpRequest))
            {
                handlerResult = CreateHttpHandlerResult(HttpStatusCode.BadRequest, "Invalid request or CanHandle() == false.");
            }
            else if (!this.pluginCache.Verify())
            {
                handlerResult = CreateHttpHandlerResult(HttpStatusCode.InternalServerError, "Could not clear cache.");
            }
            else
            {
                try
                {
                    MefResource resource = httpRequest.InputStream.XmlDeserialize<MefResource>();
                    // The catch below maps ArgumentException and its subclasses to 400. This
                    // includes what CombineWithinDirectory throws during RunWait.
                    ValidateFields(resource);
                    switch (resource.Method)
                    {
                        case Method.Run:
                            // The response (202) returns before the plugin is even acquired.
                            // Failures on this thread are reported only through status posts made
                            // by RunAsynchronous.
                            Thread thread = new Thread(() =>
                                {
                                    RunAsynchronous(resource);
                                    return;
                                });
                            thread.Start();
                            handlerResult = CreateHttpHandlerResult(HttpStatusCode.Accepted);
                            break;
                        case Method.RunWait:
                            // This blocks the request until acquisition and the run finish. Any
                            // PluginException thrown here becomes a 500 with its message.
                            PluginsUpdateInfo updateInfo = RunSynchronous(resource);
                            handlerResult = CreateHttpHandlerResult(HttpStatusCode.OK, updateInfo);
                            break;
                        case Method.Cancel:
                            CancelRequest(resource);
                            handlerResult = CreateHttpHandlerResult(HttpStatusCode.OK);
                            break;
                        default:
                            // Any Method value not listed above is treated as a bad request.
                            handlerResult = CreateHttpHandlerResult(HttpStatusCode.BadRequest);
                            break;
                    }
                }
                catch (ArgumentException e)
                {
                    handlerResult = CreateHttpHandlerResult(HttpStatusCode.BadRequest, e.Message);
                }
                catch (InvalidDataException e)
                {
                    handlerResult = CreateHttpHandlerResult(HttpStatusCode.BadRequest, e.Message);
                }
                catch (PluginException e)
                {
                    handlerResult = CreateHttpHandlerResult(HttpStatusCode.InternalServerError, e.Message);
                }
                catch (Exception e)
                {
                    // The body carries e.ToString(), which includes the stack trace.
                    handlerResult = CreateHttpHandlerResult(HttpStatusCode.InternalServerError, e.ToString());
                }
            }
            return handlerResult;
        }

      #region Methods
        
        

        /// <summary>
        /// This only cancels a plugin that is already registered. An unknown instruction/version is
        /// a no-op and never triggers a download.
        /// </summary>
        internal void CancelRequest(MefResource resource)
        {
            Guard.ArgumentNotNull(resource, "resource");
            IPluginInfo plugin = this.pluginManager.GetPlugin(resource.Instruction, resource.InstructionVersion);
            if (plugin != null)
            {
                plugin.Cancel(resource);
            }
        }

        internal PluginsUpdateInfo RunSynchronous(MefResource resource)
        {
            // Collects status posts in memory instead of sending them. The returned UpdateInfo is
            // whichever update was posted last during acquisition and RunSync.
            UpdatePluginsUpdateInfo syncInfo = new UpdatePluginsUpdateInfo();
            Guard.ArgumentNotNull(resource, "resource");
            IPluginInfo plugin = AcquireAndComposePlugin(resource, syncInfo);
            if (plugin != null)
            {
                tracer.DebugMsg("Starting plugin (Sync): " + resource.FullName);
                plugin.RunSync(resource, syncInfo);
            }
            return syncInfo.UpdateInfo;
        }

        /// <summary>
        /// Runs on its own thread. The outer catch also covers exceptions thrown while posting the
        /// error status in the inner catches, since an unhandled exception on a thread would
        /// terminate the process.
        /// </summary>
        internal void RunAsynchronous(MefResource resource)
        {
           
	    
            try
            {
		   Guard.ArgumentNotNull(resource, "resource");                          
                 
		try
		{
                 IPluginInfo plugin = AcquireAndComposePlugin(resource);
		    if (plugin != null)
		    {
			tracer.DebugMsg("Starting plugin (Async): " + resource.FullName);
			// This posts to the server (the collector is not used here) so the caller sees
			// InProgress before the plugin starts.
			UpdatePluginsResultInfo(resource, PluginsUpdateInfoStatus.InProgress, PluginsUpdateInfoReason.InProgress, this.pluginsServerRestComm);
			plugin.RunAsync(resource);
		    }
                }
                catch (PluginException e)
                {
                    tracer.ErrorMsg("Exception was caught when running the method", e);
                    // PluginException supplies its own Status and Reason. PercentComplete 100
                    // marks the attempt as finished.
                    UpdatePluginsResultInfo(resource, e.Status, e.Reason, this.pluginsServerRestComm, 100, null);
                }
                catch (Exception e)
                {
                    tracer.ErrorMsg("Exception was caught when running the method", e);
                    UpdatePluginsResultInfo(resource, PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.Other, this.pluginsServerRestComm, 100, null);
                }
            }
            catch (Exception e)
            {
                tracer.ErrorMsg("Exception was caught in RunAsynchronous that would have crashed JACC.", e);
            }
        }

        /// <summary>
        /// This is a no-op when the plugin is not registered.
        /// </summary>
        internal void WaitForTask(MefResource resource)
        {
            IPluginInfo plugin = this.pluginManager.GetPlugin(resource.Instruction, resource.InstructionVersion);
            if (plugin != null)
            {
                plugin.WaitForTask(resource);
            }
        }

        internal void Cleanup()
        {
            this.pluginManager.CleanupAll();
        }

        /// <summary>
        /// Runs only under classSync (see AcquireAndComposePlugin). Each failure step throws a
        /// PluginException whose Status and Reason are later posted or returned.
        /// </summary>
        private void AcquirePlugin(MefResource resource, IPostPluginsResults updateInfo)
        { 
			// A null target means the progress posts below go to the server.
			if (updateInfo == null)
			{
				updateInfo = this.pluginsServerRestComm;
			}
			
			// Each plugin gets a folder named by its FullName. A name that resolves outside
			// pluginsDirectory throws ArgumentException here, before anything is downloaded.
			string path = CombineWithinDirectory(this.pluginsDirectory, resource.FullName);
			// A null manifest list is reported as a NetworkError.
			IList<ManifestResponseItem> manifests = this.serverRestComm.GetManifest;
			if (manifests == null)
			{
				throw new PluginException(PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.NetworkError);
			}
			UpdatePluginsResultInfo(resource, PluginsUpdateInfoStatus.InProgress, PluginsUpdateInfoReason.FindManifestFromServer, updateInfo);
			ManifestResponseItem manifestEntry = null;
			// Matches FullName by case-insensitive ordinal comparison; if several entries match,
			// the first one wins.
			manifestEntry = manifests.FirstOrDefault((ManifestResponseItem a) => string.Compare(a.FullName, resource.FullName, StringComparison.OrdinalIgnoreCase) == 0);
			if (manifestEntry == null)
			{
				throw new PluginException(PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.InvalidManifestFromServer);
			}

			// The list always holds at least the primary plugin, so the download below always runs
			// and requests every file listed in the manifest.
			IList<string> missingDependencies = FindPluginsFromManifest(manifestEntry, resource);
			if (missingDependencies.Count > 0)
			{
				IList<string> deps = this.serverRestComm.GetMissingDll(missingDependencies, path);
				// The download succeeds only with one result per requested name. For example, 3
				// requested and 2 returned gives DownloadFailed.
				if (deps == null || deps.Count != missingDependencies.Count)
				{
					throw new PluginException(PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.DownloadFailed);
				}
			}

			UpdatePluginsResultInfo(resource, PluginsUpdateInfoStatus.InProgress, PluginsUpdateInfoReason.FinishedDownloading, updateInfo);
			// Checks every file in the folder, including files left from earlier attempts.
			// Registration happens only if none fails.
			ValidateAllPluginsInFolder(path);
			// Registered under Instruction and InstructionVersion, not FullName. Later lookups use
			// the same pair.
			this.pluginManager.AddPlugin(resource.Instruction, resource.InstructionVersion, manifestEntry.PrimaryPlugin, path);
	}

	/// <summary>
	/// The check and the acquisition share one lock, so concurrent requests for the same plugin
	/// download it once; acquisitions of different plugins also run one at a time. The final lookup
	/// happens outside the lock and returns null if the manager did not register the plugin, in
	/// which case callers skip running it.
	/// </summary>
	private IPluginInfo AcquireAndComposePlugin(MefResource resource, IPostPluginsResults updateInfo = null)
	{
            lock (classSync)
            {
                if (this.pluginManager.GetPlugin(resource.Instruction, resource.InstructionVersion) == null)
                {
                    AcquirePlugin(resource, updateInfo);
                }
            }
            return this.pluginManager.GetPlugin(resource.Instruction, resource.InstructionVersion);
		}

        
        /// <summary>
        /// Example with base C:\p: name "a" gives C:\p\a and passes. "..\x" resolves to C:\x, which
        /// does not start with "C:\p\", so it throws. The appended separator stops "C:\p2" from
        /// passing as inside "C:\p". A rooted name replaces the base in Path.Combine and is
        /// rejected. The unresolved combined path is returned, not fullPath.
        /// </summary>
        private static string CombineWithinDirectory(string baseDirectory, string name)
        {
            string combined = Path.Combine(baseDirectory, name);
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Plugin name must refer to a location inside the plugins directory.", "name");
            }
            return combined;
        }

        /// <summary>
        /// Used for success codes too. For example, 202 gets a CommErrorResponse with Error NoError
        /// and empty Details.
        /// </summary>
        private static HttpHandlerResult CreateHttpHandlerResult(HttpStatusCode code, string details = "")
        {
            CommErrorResponse commErrorResponse = new CommErrorResponse();
            commErrorResponse.Error = HttpStatusCodeMap(code);
            commErrorResponse.Source = FmsCommSource.CloudProxyPlugins;
            commErrorResponse.Details = details;
            HttpHandlerResult handlerResult = new HttpHandlerResult();
            handlerResult.StatusCode = code;
            handlerResult.ResponseBody = commErrorResponse.XmlSerialize();            
			return handlerResult;
        }
        /// <summary>
        /// Used only for RunWait, where the body is the captured update info instead of an error
        /// envelope.
        /// </summary>
        private static HttpHandlerResult CreateHttpHandlerResult(HttpStatusCode code, PluginsUpdateInfo info)
        {
            HttpHandlerResult handlerResult = new HttpHandlerResult();
            handlerResult.StatusCode = code;
            handlerResult.ResponseBody = info.XmlSerialize();            
			return handlerResult;
        }

        /// <summary>
        /// OK, Accepted and NoContent map to NoError, and BadRequest maps to InvalidRequest.
        /// Everything else, including 500, maps to GeneralError.
        /// </summary>
        private static FmsCommError HttpStatusCodeMap(HttpStatusCode code)
        {
            switch (code)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.Accepted:
                case HttpStatusCode.NoContent:
                    return FmsCommError.NoError;
                case HttpStatusCode.BadRequest:
      	            return FmsCommError.InvalidRequest;
                case HttpStatusCode.Created:
                case HttpStatusCode.NonAuthoritativeInformation:
                default:
                    return FmsCommError.GeneralError;
            }
        }

        /// <summary>
        /// Deletes the plugins and composed directories once per process
        /// and recreates them empty.
        /// </summary>
        private void ClearOutPluginsDirectory()
        {
            // Takes the same lock as acquisition, so a wipe never deletes a folder that is being
            // downloaded or validated.
            lock (classSync)
            {
                if (!isDirectoryClean)
                {
                    try
                    {
                        if (Directory.Exists(pluginsDirectory))
                        {
                            Directory.Delete(pluginsDirectory, true);
                        }
                        Directory.CreateDirectory(pluginsDirectory);

                        if (Directory.Exists(composedDirectory))
                        {
                            Directory.Delete(composedDirectory, true);
                        }
                        Directory.CreateDirectory(composedDirectory);
                    }
                    catch (Exception e)
                    {
                        tracer.ErrorMsg("Unable to delete all dlls from directory", e);
                        // Failure is only traced. The constructor still completes, and the flag
                        // stays false so a later instance tries again.
                        isDirectoryClean = false;
                        return;
                    }
                    isDirectoryClean = true;
                }
            }
        }

        /// <summary>
        /// Only checks presence. WorkId and PluginsSettingId are parsed as integers later in
        /// UpdatePluginsResultInfo, so non-numeric values pass here and fail there.
        /// </summary>
        private static void ValidateFields(MefResource resource)
		  {
			  Guard.ArgumentNotNull(resource, "resource");
			  Guard.ArgumentNotNullOrEmpty(resource.Instruction, "Instruction");
			  Guard.ArgumentNotNullOrEmpty(resource.InstructionVersion, "InstructionVersion");
			  Guard.ArgumentNotNullOrEmpty(resource.WorkId, "WorkId");
			  Guard.ArgumentNotNullOrEmpty(resource.PluginsUpdateUri, "PluginsUpdateUri");
			  Guard.ArgumentNotNullOrEmpty(resource.PluginsSettingId, "PluginsSettingId");
		  }

        /// <summary>
        /// Returns the primary plugin first, followed by any dependencies. A null DependencyList
        /// counts as none, and duplicates are kept.
        /// </summary>
        private static IList<string> FindPluginsFromManifest(ManifestResponseItem manifest, MefResource resource)
        {
            Guard.ArgumentNotNull(manifest, "manifest");
            Guard.ArgumentNotNull(resource, "resource");

            List<string> data = new List<string>();
            if (manifest.PrimaryPlugin == null)
            {
                throw new PluginException(PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.MissingPrimaryPlugin, "Required primary plugin is missing");
            }
            data.Add(manifest.PrimaryPlugin);
            if (manifest.DependencyList != null)
            {
                data.AddRange(manifest.DependencyList);
            }
            return data;
        }

        /// <summary>
        /// Posts the plugin update status for the resource to the given results target.
        /// </summary>
        private void UpdatePluginsResultInfo(
            MefResource resource,
            PluginsUpdateInfoStatus status,
            PluginsUpdateInfoReason reason,
            IPostPluginsResults updateInfo,
            int complete = 0,
            string content = null)
        {
            Guard.ArgumentNotNull(resource, "resource");
            // This checks the field, not the updateInfo parameter. A null parameter would fail at
            // the final call instead.
            Guard.ArgumentNotNull(pluginsServerRestComm, "pluginsServerRestComm");

            PluginsUpdateInfo updateInformation = new PluginsUpdateInfo();
            updateInformation.Status = status;
            updateInformation.Reason = reason;
            updateInformation.InstructionType = resource.Instruction;
            updateInformation.PercentComplete = complete;
            // Non-numeric text throws FormatException, and values beyond Int32 range throw
            // OverflowException.
            updateInformation.WorkId = Int32.Parse(resource.WorkId, CultureInfo.CurrentCulture);
            updateInformation.PluginsSettingId = Int32.Parse(resource.PluginsSettingId, CultureInfo.CurrentCulture);
            // Blank or whitespace content is sent as an empty string rather than null.
            updateInformation.PluginsResultContent = string.IsNullOrWhiteSpace(content) ? (object)"" : content;

            // new Uri throws UriFormatException for a relative or malformed PluginsUpdateUri.
            updateInfo.PutPluginsUpdateInfo(new Uri(resource.PluginsUpdateUri), updateInformation);
		}
		/// <summary>
		/// Only files directly in the folder are checked, not subfolders. The first file without a
		/// valid certificate is deleted, and the method throws BadCodeSigning naming that file,
		/// leaving the rest unchecked.
		/// </summary>
		private void ValidateAllPluginsInFolder(string folder)
		{
			string[] files = Directory.GetFiles(folder);
			foreach (string file in files)
			{
				CertificateValidationStatus status = this.fileSignatureValidator.ValidateFileDigitalSignature(file);
				if (status != CertificateValidationStatus.ValidCertificate)
				{
					File.Delete(file);
					throw new PluginException(PluginsUpdateInfoStatus.Error, PluginsUpdateInfoReason.BadCodeSigning, file);
				}
			}
		}
        #endregion
	}

    /// <summary>
    /// Derives from MarshalByRefObject, so when it is passed into another AppDomain, calls arrive
    /// through a proxy and update this instance. It keeps only the last posted update, and
    /// PutPluginsUpdateInfo returns null because nothing is sent.
    /// </summary>
    public class UpdatePluginsUpdateInfo : MarshalByRefObject, IPostPluginsResults
    {
        public PluginsUpdateInfo UpdateInfo { get; private set; }

        public IHttpWebResponseWrapper PutPluginsUpdateInfo(Uri uri, PluginsUpdateInfo pluginsUpdateInfo)
        {
            this.UpdateInfo = pluginsUpdateInfo;
            return null;
        }
    }
}
