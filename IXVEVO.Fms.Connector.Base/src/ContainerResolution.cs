namespace IXVEVO.Fms.Connector.Base {
    using Common.Diagnostic;
    using Common.DependencyInjection;
    using Common.Utility;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Web;
    using Web.External;
    using System.Threading.Tasks;
    using Common.Api.Proxy;

    /// <summary>
    /// Container class for items returned by ResolveModules.
    /// </summary>
    [Serializable]
    public class ContainerResolutionData :
        IContainerResolutionData {
        /// <summary>
        /// Content data from the Cloud Proxy.
        /// </summary>
        private ICloudProxyData cpData;

        /// <summary>
        /// Information data from the Cloud Proxy.
        /// </summary>
        private ICloudProxyInfo cpInfo;

        /// <summary>
        /// List of Connector modules that were
        /// resolved during application startup.
        /// </summary>
        private IEnumerable<IConnectorModule> modules;

        /// <summary>
        /// Store the Task for starting up all the
        /// modules so that the startup can use it
        /// later to wait for all modules to complete
        /// their shutdown before exiting.
        /// </summary>
        [NonSerialized]
        private Task<List<Task>> runningTask;

        /// <summary>
        /// Content data from the Cloud Proxy.
        /// </summary>
        public ICloudProxyData CPData {
            // Cloud Proxy data resolved from the container; crData.CPData is written through this
            // when a registration key is found in the arguments.
            get {
                return cpData;
            }
            set {
                cpData = value;
            }
        }

        /// <summary>
        /// Information data from the Cloud Proxy.
        /// </summary>
        public ICloudProxyInfo CPInfo {
            get {
                return cpInfo;
            }
            set {
                cpInfo = value;
            }
        }

        /// <summary>
        /// List of Connector modules that were
        /// resolved during application startup.
        /// </summary>
        public IEnumerable<IConnectorModule> Modules {
            get {
                return modules;
            }
            set {
                modules = value;
            }
        }

        /// <summary>
        /// Store the Task for starting up all the
        /// modules so that the startup can use it
        /// later to wait for all modules to complete
        /// their shutdown before exiting.
        /// </summary>
        public Task<List<Task>> RunningTask {
            // Excluded from serialization through its [NonSerialized] backing field, so a
            // deserialized copy has a null task.
            get {
                return runningTask;
            }
            set {
                runningTask = value;
            }
        }
    }

    /// <summary>
    /// Service implementation that will create a container
    /// Use resolution using an existing IContainer instance.
    /// </summary>
    [Serializable]
    public class ContainerResolution :
        IContainerResolution,
        IDisposable {
        /// <summary>
        /// Diagnostic object.
        /// </summary>
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ContainerResolution));

        /// <summary>
        /// Switches are matched with StartsWith, so a longer argument that begins with one of these
        /// names also matches.
        /// </summary>
        private const string InstallerParamFilename = "/installerfilename";
        private const string InstallerVersion = "/installerversion";
        private const string InstallerParamIniFile = "/configfile";

        /// <summary>
        /// Creates container dependencies, and also initializes the modules
        /// and starts them.
        /// </summary>
        /// <param name="args">
        /// The arguments passed to the system.
        /// </param>
        /// <param name="container">
        /// A reference to the composite root container that
        /// has all the existing registrations.
        /// </param>
        /// <returns>
        /// Data regarding the container, its values, and
        /// the modules that were resolved with it.
        /// </returns>
        public IContainerResolutionData ResolveContainerModules(string[] args, IContainer container) {
            Guard.ArgumentNotNull(container, "container");

            tracer.InfoMsg("Starting with arg count: {0}", null,
                args != null ? args.Length : 0);

            // Default modules must be registered before any Resolve call below, or those
            // resolutions can fail.
            container.AddDefaultModules();

            // Create the resolution data object.
            var ret = new ContainerResolutionData {
                CPInfo = container.Resolve<ICloudProxyInfo>(),
                CPData = container.Resolve<ICloudProxyData>()
            };

            var webAppConfig = container.Resolve<Web.IWebAppConfig>();
            // Both web configurations get the same container so the web layers resolve from this
            // composite root.
            webAppConfig.Container = container; // set DI container

            IWebApiConfig webApiConfig = container.Resolve<IWebApiConfig>();
            webApiConfig.Container = container; // set DI container

            if(args == null || args.Length == 0) {
                tracer.InfoMsg("Command line args not found. Trying Environment.GetCommandLineArgs().");
                // Falls back to the process command line; that array starts with the executable
                // path, which the prefix checks below skip.
                args = Environment.GetCommandLineArgs();
            }

            if(args.Length > 0) {
                tracer.InfoMsg("Args list: " + string.Join(", ", args));
                IConfigFile config = container.Resolve<IConfigFile>();

                // Registration key and FMS location from the installer file name are applied
                // first, so the INI values written below go to the config file separately.
                GetRegistrationKeyAndFmsLocationFromArgs(args, ret);

                UpdateInstallerVersionFromArgs(args, config);

                // Code to update the config file with Ini file parameters if present
                string configPath = GetInitializationFilePath(args);
                if(configPath != null) {
                    UpdateConfigFileWithArgs(ParseInstallConfigFile(configPath), config);
                    string configPathBackup = configPath + ".bak";
                    // Any earlier backup is deleted first because File.Move throws when the target
                    // exists; renaming the INI means it is applied only on the first run after
                    // install.
                    File.Delete(configPathBackup);
                    File.Move(configPath, configPathBackup);
                    tracer.InfoMsg("Renamed ini file from {0} to {1}", null, configPath, configPathBackup);
                }
            } else {
                tracer.InfoMsg("No command lines args found. Using default configuration.");
            }

            // Create modules and start them in the background.
            try {
                // If resolving fails, Modules stays null and the background task below throws when
                // it enumerates it; that fault surfaces only through RunningTask.
                ret.Modules = container.ResolveAll<IConnectorModule>();
                tracer.InfoMsg("ret.Modules.Count={0}", null, ret.Modules.Count());
            } catch(Exception ex) {
                tracer.ErrorMsg("Exception in container.ResolveAll, Install issue", ex);
            }

            // Modules start on a thread-pool task so startup returns at once; the returned list
            // holds each module's start task for a later wait on shutdown.
            ret.RunningTask = Task.Run(() => {
                List<Task> tasks = new List<Task>();
                foreach(var module in ret.Modules) {
                    try {
                        tracer.InfoMsg("Starting {0} module", null, module.GetType().Name);
                        // Only a synchronous throw from StartAsync is caught here; a fault inside
                        // the returned task is seen only by whoever awaits it.
                        tasks.Add(module.StartAsync());
                    } catch(Exception ex) {
                        tracer.ErrorMsg("Exception thrown while starting connector module: {0}", ex, module.GetType().Name);
                    }
                }
                tracer.InfoMsg("All modules started");
                return tasks;
            });

            tracer.InfoMsg("Started");
            return ret;
        }

        /// <summary>
        /// Read commandline parameter of installer version parsed from filename and update the application config file
        /// </summary>
        /// <param name="args">command line arguments passed during initialization</param>
        /// <param name="config">config file containing the application settings</param>
        public static void UpdateInstallerVersionFromArgs(string[] args, IConfigFile config) {
            if(config == null) {
                return;
            }

            if(args == null) {
                tracer.InfoMsg("Installer arguments are null. Skipping code to update the installer version.");
                return;
            }

            // Used only when no version switch is found and the config has no version yet.
            const string DefaultInstallerVersion = "4.1.99999";
            string parsedVersion = string.Empty;

            // search args string array for /installerversion switch
            for(int i = 0; i < args.Length; i++) {
                // The value is the next argument, not text after the switch; a switch in last
                // position is ignored. Only the first switch is used, even when its value fails to
                // parse.
                if(args[i].StartsWith(InstallerVersion, StringComparison.OrdinalIgnoreCase)
                        && (i + 1) < args.Length) {
                    System.Version validatedVersion;
                    string version = args[i + 1];
                    if(System.Version.TryParse(version, out validatedVersion)) {
                        // Version.ToString keeps only the components given, so "4.2.10" stays
                        // "4.2.10".
                        parsedVersion = validatedVersion.ToString();
                        break;
                    } else {
                        tracer.WarningMsg("Unable to parse version '{0}' from args.", null, version);
                        break;
                    }
                }
            }

            var currentInstallerVersion = config.GetConfigItem("InstallerVersion", string.Empty);

            if(!string.IsNullOrWhiteSpace(parsedVersion)) {
                    tracer.InfoMsg("Updating the installer version from '{0}' to '{1}'", null, currentInstallerVersion, parsedVersion);
                    config.SetConfigItem("InstallerVersion", parsedVersion);
            } else {
                tracer.InfoMsg("installer version not found.");
                
                // Don't do anything if there is a version already in place ( when empty, will read actual firmware version and report that to FMS)
                if(string.IsNullOrEmpty(currentInstallerVersion)) {
                    tracer.InfoMsg("Updating the installer version from '{0}' to '{1}'", null, currentInstallerVersion, DefaultInstallerVersion);
                    config.SetConfigItem("InstallerVersion", DefaultInstallerVersion);
                } else {
                    tracer.InfoMsg("Leaving installer version at '{0}'", null, currentInstallerVersion);
                }
            }
        }

        /// <summary>
        /// Read commandline parameters of Contract Number and FMS Location parsed from filename 
        /// </summary>
        /// <param name="args">command line arguments passed during initialization</param>
        /// <param name="crData">container to store the read data</param>
        private static void GetRegistrationKeyAndFmsLocationFromArgs (string[] args, ContainerResolutionData crData)
        {
            tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() Enter.");
            bool regKeySpecifiedExplicitly = false;
            bool fmsLocationSpecifiedExplicitly = false;
            Uri fmsLocationUri = null;
            // An all-zero Guid until parsed; it is written to the config only when parsing
            // succeeded.
            Guid reg = new Guid();

            try
            {
                if (args.Length > 0)
                {
                    tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found cmd line args.");
                    for (int i = 0; i < args.Length; i++)
                    {
                        // find /installerfilename argument
                        if (args[i] != null &&
                            args[i].StartsWith(InstallerParamFilename, StringComparison.CurrentCultureIgnoreCase))
                        {
                            tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found /installerfilename argument.");
                            // find IP or Image Registration and Location argument
                            if ((i + 1) < args.Length && args[i + 1] != null)
                            {
                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() found HP_JAMC_Setup_.. argument.");

                                // Remove extension
                                args[i + 1] = args[i + 1].Replace(".exe", "");

                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() split out HP_JAMC_Setup_*.exe argument.");
                                string regAndLocationCode;

                                if (args[i + 1].Contains("HP_JAMC_Setup_"))
                                {
                                    // Remove HP_JAMC_Setup_ portion of the installer filename
                                    regAndLocationCode = args[i + 1].Trim().Remove(0, "HP_JAMC_Setup_".Length);
                                }
                                else
                                {
                                    //This is a new format of installer file, it does not contain the setup prefix for supporting multi language (installer file name cannot contain non-english character)
                                    //FR_<registration key>_FmsFR.exe
                                    string[] parts = args[i + 1].Trim().Split("_".ToCharArray());
                                    // New-style names give no registration key: the "noregkey"
                                    // text fails Guid parsing, so only the location code, the part
                                    // after the last underscore, is used. For example
                                    // "FR_key_FmsFR" gives "noregkey_FmsFR".
                                    regAndLocationCode = "noregkey_" + parts.Last<string>();                                    
                                }

                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() remove HP_JAMC_Setup_ from argument.");
                                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() parsed reg key + stack code.");
                                string[] regKeyAndLocation = regAndLocationCode.Split("_".ToCharArray());

                                // Any other part count, such as a key containing an underscore,
                                // leaves both key and location unset and keeps scanning.
                                if (regKeyAndLocation.Length == 2)
                                {
                                    tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() split reg key and stack code");
                                    try
                                    {
                                        regKeySpecifiedExplicitly = Guid.TryParse(regKeyAndLocation[0], out reg);
                                    }
                                    catch (Exception ex)
                                    {
                                        tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs(): Error while parsing registration key. Setting to false instead of erroring out.", ex);
                                        regKeySpecifiedExplicitly = false;
                                    }

                                    tracer.DebugMsg(regKeySpecifiedExplicitly ?
                                        "GetRegistrationKeyAndFmsLocationFromArgs() found reg key" :
                                        "GetRegistrationKeyAndFmsLocationFromArgs() reg key NOT FOUND");

                                    string fmsLocationCode = regKeyAndLocation[1];

                                    if (string.IsNullOrEmpty(fmsLocationCode))
                                    {
                                        fmsLocationSpecifiedExplicitly = false;
                                        // Each break ends the scan at the first file-name switch
                                        // that split into two parts, whatever came of the location
                                        // lookup.
                                        break;
                                    }

                                    tracer.DebugMsg("Found fmsLocationCode " + fmsLocationCode);
                                    fmsLocationSpecifiedExplicitly = true;

                                    fmsLocationUri = JamcFileNameUtilities.GetPublicWebUrlByPublicWebUrlCode(fmsLocationCode);

                                    // check if the file is missing the correct location code.
                                    if (fmsLocationUri == null)
                                    {
                                        fmsLocationSpecifiedExplicitly = false;
                                        break;
                                    }

                                    tracer.DebugMsg("Found fmsLocationUri " + fmsLocationUri);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (args.Length == 0)
                {
                    tracer.WarningMsg("GetRegistrationKeyAndFmsLocationFromArgs() args length == 0.");
                }

                tracer.DebugMsg("GetRegistrationKeyAndFmsLocationFromArgs() Exit.");
            }
            catch (ArgumentException e)
            {
                tracer.ErrorMsg("An Error occurred while trying to parse Registration Key and FMS Location.", e);
            }

            // Key and location are applied independently, so a valid key with a bad location code
            // still sets the key.
            if (regKeySpecifiedExplicitly)
            {
                tracer.InfoMsg("Found RegistrationKey. Setting CloudProxy.");
                crData.CPData.RegistrationKey = reg.ToString();
            }
            else
            {
                tracer.WarningMsg(
                    "Did not find RegistrationKey from command line args.");
            }

            if (fmsLocationSpecifiedExplicitly)
            {
                tracer.InfoMsg("Found FmsLocation = " + fmsLocationUri + ". Setting CloudProxy.");
                crData.CPInfo.FmsLocation = fmsLocationUri?.ToString();
            }
            else
            {
                tracer.WarningMsg("Did not find FmsLocation from command line args.");
            }
        }

        /// <summary>
        /// Code to get the config file path from the args if present and is a valid file
        /// </summary>
        /// <param name="args">command line arguments passed during initialization</param>
        /// <returns> the Ini file path else Null which is used to stop processing </returns>
        public static string GetInitializationFilePath(string[] args)
        {
            if (args == null)
            {
                tracer.InfoMsg("Installer arguments are null. Skipping code to parse the file");
                return null;
            }
            string parsedIniFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                // Unlike the file-name parser, a null entry in args throws here.
                if (args[i].StartsWith(InstallerParamIniFile, StringComparison.OrdinalIgnoreCase) && (i + 1) < args.Length)
                {
                    // Found the INI file name
                    parsedIniFile = args[i + 1];
                    break;
                }
            }
            if (string.IsNullOrEmpty(parsedIniFile))
            {
                tracer.InfoMsg("INI file path parameter not found. Skipping code to parse the file");
                return null;
            }
            // A relative name resolves under the dynamic config directory; a rooted path in the
            // argument replaces that directory entirely through Path.Combine.
            var iniFilePath = Path.Combine(DirectoryFinder.GetDynamicConfigDirectory(), parsedIniFile);
            tracer.InfoMsg("Ini file path: " + iniFilePath);

            if (File.Exists(iniFilePath)) return iniFilePath;

            tracer.InfoMsg("INI file not found. Skipping code to parse the file");
            return null;
        }

        /// <summary>
        /// Code to read the configuration parameters in the INI file
        /// </summary>
        /// <param name="filePath">Ini file used for storing the initialization parameters</param>
        /// <returns>Ini file containing the key values as parameter name and its value in Upper case</returns>
        public static Dictionary<string, string> ParseInstallConfigFile(string filePath)
        {
            var installArgs = new Dictionary<string, string>();
            try
            {
                // Read each lines in INI file( Ignoring lines starting with '#' tag) 
                // and parse the pairs using the '=' sign
                foreach (var line in File.ReadAllLines(filePath))
                {
                    tracer.InfoMsg("ini line: '{0}'", null, line);
                    var currentParseLine = line.Trim();
                    // Lines starting with '=' have no key and are dropped, which keeps
                    // parsedLine[0] below always a key.
                    if (string.IsNullOrWhiteSpace(currentParseLine)
                        || currentParseLine.StartsWith("#", StringComparison.OrdinalIgnoreCase)
                        || currentParseLine.StartsWith("=", StringComparison.OrdinalIgnoreCase))
                    {
                        continue; // we hit a blank line, or comment line, or parameterless line
                    }
                    
                    // At most two parts, so a value can contain '=': "A=b=c" gives key "A" and
                    // value "b=c". RemoveEmptyEntries makes "KEY=" a single part with an empty
                    // value.
                    var parsedLine = currentParseLine.Split(new[] { '=' },
                        2, StringSplitOptions.RemoveEmptyEntries);

                    // Convert the paramter name to upperCase
                    // Parameter will always have a key
                    var key = parsedLine[0].Trim().ToUpperInvariant();

                    // Parameter may or may not have a value
                    string value = parsedLine.Length > 1 ? parsedLine[1].Trim() : string.Empty;

                    // only unique keys are allowed
                    if (installArgs.All(a => a.Key != key))
                    {
                        installArgs.Add(key, value);
                    }
                }
            }
            catch (Exception e)
            {
                // A read failure returns whatever pairs were parsed before it, possibly none,
                // instead of throwing.
                tracer.WarningMsg("Unable to parse ini file: {0}", e, filePath);
            }

            return installArgs;
        }

        /// <summary>
        /// Loops through the list of install (ini file) args to update the
        /// Config file with all the known fields
        /// </summary>
        /// <param name="installArgs">Ini file for overriding the existing configuration</param>
        /// <param name="config">the app config file for the initializtion</param>
        private static void UpdateConfigFileWithArgs(Dictionary<string, string> installArgs, IConfigFile config)
        {
            try
            {
                string parsedRegistrationKey = null;
                foreach (var _iniActivityParams in installArgs)
                {
                    // Keys with empty values never overwrite existing config settings.
                    if (string.IsNullOrWhiteSpace(_iniActivityParams.Key) ||
                        string.IsNullOrWhiteSpace(_iniActivityParams.Value))
                    {
                        continue; // skip unnamed or empty parameters
                    }

                    string paramToUpdateInConfigFile = null;
                    string paramValue = _iniActivityParams.Value;
                    // Keys arrive upper-cased from ParseInstallConfigFile, so only upper-case
                    // labels can match.
                    switch (_iniActivityParams.Key) // match INI params with AppConfig params in the AppSettings section
                    {
                        /*
                            Keys in Ini File               | Args to read in Config File
                          ---------------------------------+------------------------------
                            DEVICELISTURI                  | DeviceListUri
                            DEVICERESULTSURI               | DeviceResultsUri
                            DEVICERESULTSURIINTERVAL       | DeviceResultsUriInterval
                            CUSTOMERSETASKFORWORKINTERVAL  | CustomerSetAskForWorkInterval
                            CUSTOMERSETPOSTWORKRESULTINTERVAL | CustomerSetPostWorkResultInterval
                            ENABLEDEFAULTAUTODISCOVERY     | EnableDefaultAutoDiscovery
                            FMSLOCATION                    | FmsLocation
                            REGISTRATIONKEY                | RegistrationKey
                            CUSTOMERSETSNMPRETRIES         | CustomerSetSnmpRetries
                            CUSTOMERSETSNMPTIMEOUT         | CustomerSetSnmpTimeout
                        */
                        case "ENABLEDEFAULTAUTODISCOVERY":
                            paramToUpdateInConfigFile = "EnableDefaultAutoDiscovery";
                            bool isDefaultAutoDiscoveryEnabled;
                            // Anything not parsing as true, such as "yes" or "1", is written as
                            // "False".
                            paramValue = bool.TryParse(_iniActivityParams.Value, out isDefaultAutoDiscoveryEnabled)
                                && isDefaultAutoDiscoveryEnabled ? "True" : "False";
                            break;
                        case "FMSLOCATION":
                            paramToUpdateInConfigFile = "FmsLocation";
                            break;
                        case "REGISTRATIONKEY":
                            // Held back, not written in the loop; see the write after it.
                            parsedRegistrationKey = _iniActivityParams.Value;
                            break;
                        case "CUSTOMERSETSNMPRETRIES":
                            paramToUpdateInConfigFile = "CustomerSetSnmpRetries";
                            break;
                        case "CUSTOMERSETSNMPTIMEOUT":
                            paramToUpdateInConfigFile = "CustomerSetSnmpTimeout";
                            break;
                        case "CUSTOMERSETASKFORWORKINTERVAL":
                            paramToUpdateInConfigFile = "CustomerSetAskForWorkInterval";
                            break;
                        case "CUSTOMERSETPOSTWORKRESULTINTERVAL":
                            paramToUpdateInConfigFile = "CustomerSetPostWorkResultInterval";
                            break;
                        case "DEVICELISTURI":
                            paramToUpdateInConfigFile = "DeviceListUri";
                            break;
                        case "DEVICERESULTSURI":
                            paramToUpdateInConfigFile = "DeviceResultsUri";
                            break;
                        case "DEVICERESULTSURIINTERVAL":
                            paramToUpdateInConfigFile = "DeviceResultsUriInterval";
                            break;
                    }
                    // parameter is undefined. skip
                    if (paramToUpdateInConfigFile == null) { continue; }

                    // update config item with key and value
                    config.SetConfigItem(paramToUpdateInConfigFile, paramValue);
                    // Values other than the auto-discovery flag are written unvalidated exactly as
                    // read.
                    tracer.InfoMsg("Updated config from INI file: {0} = {1}", null, paramToUpdateInConfigFile, paramValue);
                }

                if (!string.IsNullOrWhiteSpace(parsedRegistrationKey))
                {
                    // only write to config last in order to prevent setting registration token from loading a new config file
                    // before other settings in the installer can be updated
                    config.SetConfigItem("RegistrationKey", parsedRegistrationKey);
                    tracer.InfoMsg("Updated registration key from INI file.");
                }
            }
            catch (Exception e)
            {
                tracer.WarningMsg("Error trying to update config file", e);
            }
        }

        /// <summary>
        /// Release all resources.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            tracer.DebugMsg("ContainerResolution Dispose()");
        }
    }
}
