namespace IXVEVO.Fms.Connector.Base.RetrieveLogFiles
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    ///     Work Handler for Retrieve Log Files from the Printing Device
    /// </summary>
    public class RetrieveLogFilesWorkHandler :
        WorkHandler<RetrieveLogFilesRequest, RetrieveLogFilesResponse>
    {
        #region Constant Fields

        /// <summary>
        /// The file manifest name.
        /// </summary>
        private const string fileManifestName = "logFileManifest.txt";

        #endregion

        #region Static Fields

        /// <summary>
        ///     Configuration file wrapper.
        /// </summary>
        private static IFile fileWrapper;

        /// <summary>
        ///     Instrumentation tracer.
        /// </summary>
        private static readonly ITracer Tracer =
            InstrumentationFactory.CreateTracer(typeof(RetrieveLogFilesWorkHandler));

        /// <summary>
        /// The directory wrapper.
        /// </summary>
        private static IDirectory directoryWrapper;

        /// <summary>
        /// The fms json client.
        /// </summary>
        private static IFmsJsonClient fmsJsonClient;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="RetrieveLogFilesWorkHandler" />
        ///     class.
        /// </summary>
        /// <param name="responder">
        ///     The responder.
        /// </param>
        /// <param name="fileWrapperParam">
        ///     The config File Wrapper.
        /// </param>
        /// <param name="directoryWrapperParam">
        ///     The directory Wrapper Param.
        /// </param>
        /// <param name="jsonClient">
        /// The json Client.
        /// </param>
        public RetrieveLogFilesWorkHandler(
            IWorkResultResponder responder,
            IFile fileWrapperParam,
            IDirectory directoryWrapperParam,
            IFmsJsonClient jsonClient)
            : base(responder)
        {
            Guard.ArgumentNotNull(fileWrapperParam, nameof(fileWrapperParam));
            Guard.ArgumentNotNull(directoryWrapperParam, nameof(directoryWrapperParam));
            Guard.ArgumentNotNull(jsonClient, nameof(jsonClient));

            // The fields are static, so every instance uses the dependencies passed to the most
            // recently constructed handler, including inside PostFileResult.
            fileWrapper = fileWrapperParam;
            directoryWrapper = directoryWrapperParam;
            fmsJsonClient = jsonClient;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the work type.
        /// </summary>
        public override WorkType WorkType
        {
            get
            {
                return WorkType.RetrieveLogFiles;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The handle async.
        /// </summary>
        /// <param name="correlationData">
        /// The correlation data.
        /// </param>
        /// <param name="request">
        /// The request.
        /// </param>
        /// <param name="cancelToken">
        /// The cancel token.
        /// </param>
        /// <exception cref="ArgumentException">
        ///     The date that was provided was not in the proper format.
        /// </exception>
        protected override async Task HandleAsync(
            IDictionary<string, string> correlationData,
            RetrieveLogFilesRequest request,
            CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(request, nameof(request));
            // Date must be non-null. The empty string is allowed and means today.
            Guard.ArgumentNotNull(request.Date, "request.Date");

            // This will ensue that we have a string we can check with nonempty contents and avoids null requests.
            Guard.ArgumentListNotNullOrEmpty(request.Files, "request.Files");

            DateTime dateTime;
            // A non-empty date must match "yyyy-MM-dd" exactly under the invariant culture, or the
            // whole request throws before any file is read.
            if (request.Date == string.Empty)
            {
                dateTime = DateTime.Today;
            }
            else if (!DateTime.TryParseExact(
                request.Date,
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out dateTime))
            {
                throw new ArgumentException(
                    "The date that was provided was not in the proper format.", nameof(request.Date));
            }

            List<string> successfulFilenames = new List<string>();

            // Map our filename to the directory location based on request date.
            IEnumerable<string> mappedFileNames = MapFilesWithDate(dateTime, request.Date, request.Files);
            List<Task> postAwaitables = new List<Task>();
            string loggingPath = DirectoryFinder.GetDynamicTracingDirectory(string.Empty);
            string configPath = DirectoryFinder.GetDynamicConfigDirectory(string.Empty);

            // Both directories are needed for the manifest and the path roots, so the request
            // fails before anything is listed or posted.
            if (loggingPath == null || configPath == null)
            {
                this.PostResult(
                    correlationData,
                    new RetrieveLogFilesResponse
                    {
                        State = new State
                        {
                            Result = "Failed",
                            Reason = "UnableToGetDynamicDirectories"
                        },
                        FilesDownloaded = null
                    });
                return;
            }

            // Removes the IXVEVO/JAMC/tracing segment. For example, root/IXVEVO/JAMC/tracing
            // becomes root/, so requested names that begin with IXVEVO/JAMC resolve from there.
            var hprootPath = loggingPath?.Replace(Path.Combine("IXVEVO", "JAMC", "tracing"), "");
            var locationOfConnector = AppDomain.CurrentDomain.BaseDirectory;
            ASCIIEncoding ascii = new ASCIIEncoding();
            try
            {
                // Only DirectoryNotFoundException is caught. If any one of the four folders is
                // missing, the whole manifest is skipped, but the requested files are still read
                // below.
                var hprootFiles = directoryWrapper.EnumerateFiles(loggingPath).ToList();
                var hprootEapFiles = directoryWrapper.EnumerateFiles(Path.Combine(loggingPath, "EAP")).ToList();
                var configDirFiles = directoryWrapper.EnumerateFiles(configPath).Where(file => file.EndsWith(".db") || file.EndsWith(".xml"))
                    .ToList();
                var connectorLoggingFiles = directoryWrapper.EnumerateFiles(locationOfConnector)
                    .Where(@file => @file.EndsWith(".xml") || @file.EndsWith(".dll.config") || @file.EndsWith(".exe.config")).ToList();

                var fileNameRetrieval = new List<string>();
                fileNameRetrieval.AddRange(hprootFiles);
                fileNameRetrieval.AddRange(hprootEapFiles);
                fileNameRetrieval.AddRange(configDirFiles);
                fileNameRetrieval.AddRange(connectorLoggingFiles);

                // Keeps only the text after the last backslash, so "C:\x\trace.log" becomes
                // "trace.log". Names are joined with "\n".
                var fileManifestString = string.Join("\n", fileNameRetrieval.Select((logFile) => logFile.Split('\\').LastOrDefault()));

                // This is empty only when all four listings are empty. In that case no manifest is
                // sent or counted.
                if (!string.IsNullOrEmpty(fileManifestString))
                {
                    // Add our fileName to our list of successfulFilenames
                    successfulFilenames.Add(fileManifestName);

                    RetrievedFile retrievedFile = new RetrievedFile
                    {
                        CustomerId = request.CustomerId,
                        FileName = fileManifestName,
                        Content = ascii.GetBytes(fileManifestString),
                        Date = request.Date
                    };

                    // Every successfulFilenames.Add must be paired with one postAwaitables.Add in
                    // the same order, because the catch below matches them by index.
                    postAwaitables.Add(PostFileResult(request.PutLogFileUrl, retrievedFile));
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                Tracer.ErrorMsg("Error populating log manifest: " + ex);
            }

            // For each requested file.
            foreach (string logFile in mappedFileNames)
            {
                // This will create the path from the application startup directory where our log files reside.
                string fileToRead = logFile;
                // Drops the first three characters, which is the "{0}" marker when the name begins
                // with it. Names containing ".." keep it and are left to the containment check.
                if (fileToRead.Contains("{0}") && !fileToRead.Contains(".."))
                {
                    // Instead of {0}\...
                    fileToRead = fileToRead.Remove(0, 3);
                }

                try
                {
                    string readFile = null;
                    string fileName = fileToRead;
                    // Names containing IXVEVO/JAMC/ resolve under the root derived above. All
                    // others resolve under the connector's base directory.
                    string searchRoot = fileName.Contains("IXVEVO" + Path.DirectorySeparatorChar + "JAMC" + Path.DirectorySeparatorChar)
                                              ? hprootPath
                                              : locationOfConnector;
                    string fileToSearch = Path.Combine(searchRoot, fileToRead);
                    string fullRoot = Path.GetFullPath(searchRoot);
                    // The trailing separator stops a sibling such as "root2" from passing the
                    // prefix test for "root".
                    if (!fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        fullRoot += Path.DirectorySeparatorChar;
                    }

                    // Skips any name that resolves outside its root, for example through "..". The
                    // comparison ignores case.
                    if (!Path.GetFullPath(fileToSearch).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        Tracer.ErrorMsg("Error: File " + fileToSearch + " is outside the permitted directories.");
                        continue;
                    }

                    string baseFileToSearch = fileToSearch;

                    // special case is 0, since it's a regular old file
                    // everything else will be rotated.
                    int count = 0;
                    // Reads base, then base.1, base.2 and so on, up to the first missing index.
                    // Each file is inserted in front of the text read so far, so for base, .1 and
                    // .2 the result is .2 + .1 + base.
                    while (true)
                    {
                        if (count != 0)
                        {
                            // break the loop if we reach an index with no file.
                            fileToSearch = baseFileToSearch + "." + count.ToString(CultureInfo.InvariantCulture);
                        }

                        if (fileWrapper.Exists(fileToSearch))
                        {
                            string contents = fileWrapper.ReadAllText(fileToSearch);
                            readFile = readFile?.Insert(0, contents) ?? contents;
                        }
                        else
                        {
                            // we need at least one to be there
                            // we want to break from loop if we can't find any of them.
                            if (count == 0)
                            {
                                // A missing base file ends the search, so rotated files are not
                                // read even if they exist.
                                Tracer.ErrorMsg("Error: File " + fileToSearch + " was not found.");
                            }

                            break;
                        }

                        count++;
                    }

                    if (readFile != null)
                    {
                        // ASCII encoding replaces non-ASCII characters with '?'.
                        byte[] fileBytes = ascii.GetBytes(readFile);
                        // The name is counted before its post completes. It is removed again below
                        // if that post fails.
                        successfulFilenames.Add(fileToRead);

                        RetrievedFile retrievedFile = new RetrievedFile
                        {
                            CustomerId = request.CustomerId,
                            FileName = fileToRead,
                            Content = fileBytes,
                            Date = request.Date
                        };

                        postAwaitables.Add(PostFileResult(request.PutLogFileUrl, retrievedFile));
                    }
                }
                catch (IOException ex)
                {
                    // Only IOException is caught. Any other exception leaves HandleAsync without
                    // posting a result.
                    Tracer.ErrorMsg("Error reading log: " + ex);
                }
            }

            try
            {
                // Wait until all sub posts are complete.
                await Task.WhenAll(postAwaitables);
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("Encountered exception while retrieving log files: " + ex.Message);
                // WhenAll throws if any post faulted or was cancelled. This keeps only the names
                // whose task succeeded, which relies on the index pairing described above.
                successfulFilenames = successfulFilenames.Where((name, index) => !postAwaitables[index].IsFaulted && !postAwaitables[index].IsCanceled).ToList();
            }
            finally
            {
                // We want this to execute regardless of any failure in the file posts above.
                if (successfulFilenames.Count == 0)
                {
                    // Runs whether or not any post failed, so exactly one result is posted once
                    // the reads complete.
                    this.PostResult(
                        correlationData,
                        new RetrieveLogFilesResponse
                        {
                            State = new State
                            {
                                Result = "Failed",
                                Reason = "NoLogFilesFound"
                            },
                            FilesDownloaded = null
                        });
                }
                else
                {
                    this.PostResult(
                        correlationData,
                        new RetrieveLogFilesResponse
                        {
                            State = new State
                            {
                                Result = "Success",
                                Reason = "Applied"
                            },
                            FilesDownloaded = successfulFilenames
                        });
                }
            }
        }

        /// <summary>
        ///     This method attempts to post a log file to the HpConnector.
        /// </summary>
        /// <param name="address">
        ///     The address.
        /// </param>
        /// <param name="retrievedFile">
        ///     holds all fields required to retrieve a file.
        /// </param>
        /// <returns>The <see cref="Task" />.</returns>
        private static async Task PostFileResult(string address, RetrievedFile retrievedFile)
        {
            // Mutates the caller's object and always sends backslash separators to the server.
            retrievedFile.FileName = retrievedFile.FileName.Replace(Path.DirectorySeparatorChar, '\\');
            // Only null falls back to the default path.
            address = address ?? "/ProxyAPI/ConnectorLogFile";
            Tracer.DebugMsg("Posting Log File: " + retrievedFile.FileName + " from date: " + retrievedFile.Date + " for CustomerId "  + retrievedFile.CustomerId);
            // Post our result to IXVEVO Connector
            await fmsJsonClient.PutAsync(address, retrievedFile);
        }

        /// <summary>
        /// Formats the list of files provided so that the request contains the proper date information.
        /// </summary>
        /// <param name="date">
        /// The date.
        /// </param>
        /// <param name="dateString">
        /// The date string.
        /// </param>
        /// <param name="files">
        /// The files.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable{String}"/>.
        /// </returns>
        private static IEnumerable<string> MapFilesWithDate(DateTime date, string dateString, IEnumerable<string> files)
        {
            List<string> resultFileNames = new List<string>();
            // The empty date maps to today, so it never gets a suffix.
            bool swapDateInLog = date != DateTime.Today;
            foreach (var file in files)
            {
                string newFilePath = file.Replace('\\', Path.DirectorySeparatorChar);

                // The tests run on the raw name and are case-sensitive, so "Config" still gets the
                // date suffix. For example, "logs\trace.log" with dateString D becomes
                // "logs/trace.log.D" on a platform whose separator is '/'.
                if (!file.Contains("config") && !file.Contains(Path.DirectorySeparatorChar + "EAP" + Path.DirectorySeparatorChar) && !file.Contains(@".xml") && !file.Contains(@".XML") && swapDateInLog)
                {
                    // Append the date request.
                    newFilePath = newFilePath + "." + dateString;
                }

                Tracer.DebugMsg("Requesting File: " + newFilePath);
                resultFileNames.Add(newFilePath);
            }

            return resultFileNames;
        }

        #endregion
    }
}
