using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code.EventRouter;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// This is a class for reading and writing JAMC config file changes to other file formats and writing other library's config changes to their files.
    /// Singleton object is available via ConfigFile.Instance. Uses internal objects for holding connector key value pairs and temporary parsing.
    /// </summary>
    public sealed class ConfigFile : IConfigFile, IDisposable
    {
        /// <summary>
        /// Internal object that tracks and holds current connector config settings.
        /// </summary>
        private readonly ConfigHelper properties;

        /// <summary>
        /// Internal object to help with parsing and merging key value pairs.
        /// </summary>
        private ConfigHelper tempProperties;

        /// <summary>
        /// The tracer
        /// </summary>
        private readonly ITracer Tracer = InstrumentationFactory.CreateTracer("ConfigFile", typeof(ConfigFile));

        /// <summary>
        /// The object used to protect and unprotect strings in the config file
        /// </summary>
        private readonly Encryption encryption;

        /// <summary>
        /// These constants go with the CommunicationLibrary.dll.config file.
        /// </summary>
        private const string NS_URI = "www.hp.com/schemas/fms/proxy/config/2012/03/13";

        /// <summary>
        /// The xml file namespace prefix
        /// </summary>
        private const string NS_PRE = "fms";

        /// <summary>
        /// The namespace constant
        /// </summary>
        private const string NAMESPACE = "IXVEVO.JAMC";

        /// <summary>
        /// The JAMC configuration file name
        /// </summary>
        private const string CONFIGFILENAME = "Config";

        /// <summary>
        /// The file extension
        /// </summary>
        private const string FILE_EXTENSION = "xml";

        /// <summary>
        /// The JAMC customer setting identification
        /// </summary>
        private const string CUSTOMERSET = "CustomerSet";

        /// <summary>
        /// The constant to use when we need to do some special work for FmsCommon.dll.config changes
        /// </summary>
        private const string EapDeviceLibFile = "EapDeviceLib.dll.config";

        /// <summary>
        /// The EAP network library configuration file
        /// </summary>
        private const string EapNetworkLibFile = "EapNetworkLib.dll.config";

        /// <summary>
        /// The name of the Communication Library config file
        /// </summary>
        private const string CommunicationLibraryConfigFile = "IXVEVO.Fms.CommunicationLibrary.dll.config";

        /// <summary>
        /// The name of the Connector Base library config file
        /// </summary>
        private const string ConnectorBaseConfigFile = "IXVEVO.Fms.Connector.Base.dll.config";

        /// <summary>
        /// The name of the JAMC monitor config file.
        /// </summary>
        private const string ConnectorMonitorConfigFile = "IXVEVO.Fms.Connector.Monitor.Service.exe.config";

        /// <summary>
        /// The name of the JAMC service config file.
        /// </summary>
        private const string ConnectorServiceConfigFile = "IXVEVO.Fms.Connector.Service.exe.config";

        /// <summary>
        /// The eap log configuration file
        /// </summary>
        private const string EapLogConfigFile = "EapLogConfig.xml";

        /// <summary>
        /// The name of the primary config file.
        /// </summary>
        /// <value>
        /// The name of the primary file.
        /// </value>
        public static string PrimaryFileName
        {
            get
            {
                // Evaluates to "IXVEVO.JAMC.Config.xml"; file dispatch matches path suffixes
                // against this.
                return NAMESPACE + "." + CONFIGFILENAME + "." + FILE_EXTENSION;
            }
        }
        
        /// <summary>
        /// The names of the secondary config files.
        /// </summary>
        /// <value>
        /// The names of the secondary files.
        /// </value>
        private static List<string> SecondaryConfigFileNames
        {
            get
            {
                // A new list is built on every call. Its order decides the order in which files
                // are loaded and flushed.
                return new List<string>
                {
                    EapDeviceLibFile,
                    EapNetworkLibFile,
                    CommunicationLibraryConfigFile,
                    ConnectorBaseConfigFile,
                    ConnectorMonitorConfigFile,
                    ConnectorServiceConfigFile,
                    EapLogConfigFile
                };
            }
        }

        /// <summary>
        /// Gets the primary file path.
        /// </summary>
        /// <value>
        /// The primary file path.
        /// </value>
        private string PrimaryFilePath { get; }

        /// <summary>
        /// Gets the secondary file path.
        /// </summary>
        /// <value>
        /// The secondary file path.
        /// </value>
        private string SecondaryFilePath { get; }

        /// <summary>
        /// The fully qualified primary file name.
        /// </summary>
        public string FullPrimaryFileName { get; }

        /// <summary>
        /// The fully qualified secondary file names.
        /// </summary>
        /// <value>
        /// The full secondary file names.
        /// </value>
        private List<string> FullSecondaryFileNames { get; }

        /// <summary>
        /// Gets all config files.
        /// </summary>
        /// <value>
        /// All config files.
        /// </value>
        private Collection<string> AllConfigFiles { get; }

        /// <summary>
        /// The _instance
        /// </summary>
        private static volatile ConfigFile instance;

        /// <summary>
        /// The synchronization root
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Source of the cancellation.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Gets the singleton config.
        /// Singleton object is available via ConfigFile.Instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static ConfigFile Instance
        {
            get
            {
                // Fast path without the lock; the field is volatile so a fully constructed
                // instance is seen by other threads.
                if (instance != null)
                {
                    return instance;
                }

                lock (syncRoot)
                {
                    // Checked again under the lock so two threads racing past the first check
                    // build only one instance.
                    if (instance == null)
                    {
                        instance = new ConfigFile(PrimaryFileName, SecondaryConfigFileNames);
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// Creates a new connector config object based on the config file.
        /// </summary>
        /// <param name="primaryConfigFile">The primary config file name.</param>
        /// <param name="secondaryConfigFiles">The secondary config file names.</param>
        internal ConfigFile(string primaryConfigFile, IEnumerable<string> secondaryConfigFiles)
        {
            string encryptionKey = null;

            this.PrimaryFilePath = DirectoryFinder.GetDynamicConfigDirectory();
            this.SecondaryFilePath = AppDomain.CurrentDomain.BaseDirectory;

            this.FullPrimaryFileName = Path.Combine(this.PrimaryFilePath, primaryConfigFile);
            // Secondary files live beside the executable; the primary file lives in the dynamic
            // config directory.
            this.FullSecondaryFileNames = secondaryConfigFiles
                .Select(filename => Path.Combine(SecondaryFilePath, filename)).ToList();
            // The primary file is appended after the secondary files, so it is loaded and flushed
            // last.
            this.AllConfigFiles = new Collection<string>(this.FullSecondaryFileNames)
            {
                this.FullPrimaryFileName
            };

            // ConfigHelper is given the file list so settings can be filtered per file and
            // dirty-tracked per file at flush time.
            this.properties = new ConfigHelper(this.AllConfigFiles);

            Tracer.DebugMsg("Creating new ConfigFile object primary file = " + this.FullPrimaryFileName + ", secondary files = " + this.FullSecondaryFileNames);

            // Load must run before the entropy check, so an entropy value already stored in the
            // primary file is reused. Otherwise existing encrypted values could not be decrypted.
            bool loaded = this.Load();

            if (!this.properties.ContainsSetting("InternalGeneratedEntropy"))
            {
                // This runs only on first start, or when the stored entropy is gone. It goes
                // through the entropy setter, which bypasses the block in SetConfigItem, and is
                // flushed to the primary file at once. When a config file failed to load, the
                // value is kept in memory only and the files are left as they are.
                var entropy = Convert.ToBase64String(Encryption.GenerateRandomEntropy());
                if (loaded)
                {
                    this.SetEntropyConfigItem("InternalGeneratedEntropy", entropy);
                }
                else
                {
                    this.SetConfigItemNoFlush("InternalGeneratedEntropy", entropy);
                }
            }

            // This reads the raw stored value, skipping the CustomerSet override logic and the
            // entropy block in GetConfigItem.
            encryptionKey = this.GetEntropyConfigItem("InternalGeneratedEntropy", null);
            this.encryption = new Encryption(encryptionKey);

            // The constructor assigns the singleton itself, so an instance built directly through
            // the internal constructor also replaces Instance.
            instance = this;
        }

        /// <summary>
        /// Gets the specified config item from the file.
        /// </summary>
        /// <param name="itemName">Name of the config item.</param>
        /// <param name="itemDefault">The default value to return if the item is not found.</param>
        /// <returns>
        /// The value of the configuration item.
        /// </returns>
        public string GetConfigItem(string itemName, string itemDefault)
        {
            return this.GetConfigItem(itemName, itemDefault, true);
        }

        /// <summary>
        /// Gets the specified config item from the file.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemDefault">The default value to return if the item is not found.</param>
        /// <param name="addDefaultToSettings">if set to <c>true</c> will add the default value to the settings if the item was not found and the item default is not null.</param>
        /// <returns>
        /// The value of the configuration item.
        /// </returns>
        public string GetConfigItem(string itemName, string itemDefault, bool addDefaultToSettings)
        {
            // ConfigSettingExists is checked before anything else, so a name it does not know
            // returns null rather than itemDefault, and nothing is added to the settings.
            if (itemName == null || !properties.ConfigSettingExists(itemName))
            {
                return null;
            }

            var result = itemDefault;

            lock (syncRoot)
            {
                if (properties.ContainsSetting(itemName))
                {
                    // We never want to return any user values for the InternalGeneratedEntropy - internal to encryption only
                    if (itemName == "InternalGeneratedEntropy")
                    {
                        // The entropy value exists only to key the Encryption object; callers of
                        // the public getter get their own default back, never the stored entropy.
                        // GetEntropyConfigItem is the only way to read it.
                        return itemDefault;
                    }

                    // Skip the customerset entries for now
                    if (itemName.StartsWith(CUSTOMERSET, StringComparison.OrdinalIgnoreCase))
                    {
                        // A name that already starts with CustomerSet (any case) is returned as
                        // stored. This stops a lookup of "CustomerSetCustomerSet..." names.
                        return properties.GetValue(itemName);
                    }

                    // Check for customerset setting
                    string userSetting = CUSTOMERSET + itemName;

                    // For "SnmpTimeout" the override key is "CustomerSetSnmpTimeout". With no such
                    // key, the connector value is used.
                    if (!properties.ContainsSetting(userSetting))
                    {
                        return properties.GetValue(itemName);
                    }

                    string value = properties.GetValue(userSetting);
                    // An empty customer value counts as unset and falls back to the connector
                    // value.
                    if (string.IsNullOrEmpty(value))
                    {
                        return properties.GetValue(itemName);
                    }

                    result = value;
                }
                else
                {
                    // Lastly, just the default value
                    if (addDefaultToSettings && itemDefault != null)
                    {
                        // This writes the default and flushes to disk while syncRoot is held.
                        // Monitor locks are re-entrant, so the nested lock in SetConfigItemNoFlush
                        // does not block. The caller still receives itemDefault.
                        SetConfigItem(itemName, itemDefault);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the decrypted config item from the file.
        /// </summary>
        /// <param name="item">Name of the item.</param>
        /// <param name="itemDefault">The default value to return if the item is not found.</param>
        /// <param name="addDefaultToSettings">Adds the default to the connector settings if the item was not found and the item default is not null.</param>
        /// <returns>
        /// The decrypted value of the configuration item.
        /// </returns>
        public string GetDecryptedConfigItem(string item, string itemDefault, bool addDefaultToSettings)
        {
            if (item == null)
            {
                return null;
            }

            string value = this.GetConfigItem(item, itemDefault, addDefaultToSettings);

            // CustomerSet values are returned unchanged. The check here is case-sensitive, unlike
            // the one in GetConfigItem.
            if (value == null || item.StartsWith(CUSTOMERSET, StringComparison.Ordinal))
            {
                // Customer settings are never encrypted
                return value;
            }

            // Whatever GetConfigItem returned goes through Unprotect, including itemDefault when
            // the item was missing. A default passed here is therefore treated as a protected
            // value.
            return this.encryption.Unprotect(value);
        }

        /// <summary>
        /// Sets the specified config item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemValue">The item value.</param>
        public void SetConfigItem(string itemName, string itemValue)
        {
            // The entropy key cannot be changed through the public setter; only
            // SetEntropyConfigItem writes it. A null itemValue removes the setting.
            if (itemName == null || itemName == "InternalGeneratedEntropy")
            {
                return;
            }

            SetConfigItemNoFlush(itemName, itemValue);

            // Every single set rewrites the primary file and any secondary file that has pending
            // changes. Batch callers use SetConfigItemNoFlush and flush once.
            Flush();
        }

        /// <summary>
        /// Determines whether the file is ready for read or write.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if file is ready; otherwise, <c>false</c>.</returns>
        public static bool IsFileReady(string fileName)
        {
            try
            {
                // Try to open the file for read/write, cannot block other users
                using (var inputStream = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    // FileShare.None makes the open fail whenever any other handle is open on the
                    // file. An existing but zero-length file is also reported as not ready.
                    return inputStream.Length > 0;
                }
            }
            catch (Exception)
            {
                // If the file cannot be accessed, it is not ready to read/write
                return false;
            }
        }

        /// <summary>
        /// Sets the connector config item, but don't flush. You MUST call flush to persist config!
        /// </summary>
        /// <param name="setting">The config setting key.</param>
        /// <param name="itemValue">The config setting value.</param>
        private void SetConfigItemNoFlush(string setting, string itemValue)
        {
            lock (syncRoot)
            {
                if (itemValue != null)
                {
                    // A change event is published only when AddOrUpdateSetting reports a change,
                    // so rewriting the same value stays silent.
                    if (this.properties.AddOrUpdateSetting(setting, itemValue))
                    {
                        PublishItemChangedEvent(setting, itemValue);
                    }
                }
                else
                {
                    // Removal always publishes a null-valued change event, even when the setting
                    // was not present.
                    properties.Remove(setting);
                    PublishItemChangedEvent(setting, null);
                }
            }
        }

        /// <summary>
        /// Publishes a settings changed event.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="value">The value.</param>
        private static void PublishItemChangedEvent(string setting, string value)
        {
            // This runs inside syncRoot for every change, so event handlers execute while the
            // config lock is held.
            ConnectorContext.EventRouter.PublishEvent(new ConfigItemChangedEvent(setting, value));
        }

        /// <summary>
        /// Sets the encrypted connector config item and persists the config to disk.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="itemValue">The item value.</param>
        public void SetEncryptedConfigItem(string itemName, string itemValue)
        {
            string protectedValue = null;

            if (itemValue != null)
            {
                // A null value skips encryption and ends up removing the setting.
                protectedValue = this.encryption.Protect(itemValue);
            }

            this.SetConfigItem(itemName, protectedValue);
        }

        /// <summary>
        /// Sets the connector config settings.
        /// </summary>
        /// <param name="configSettings">The connector configuration settings.</param>
        /// <returns>
        /// A ConnectorConfigSettingsResults with connector config settings.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// ConfigKeys;configSettings is null
        /// or
        /// AskForWorkInterval;AskForWorkInterval is null
        /// or
        /// PostWorkResultInterval;PostWorkResultInterval is null
        /// or
        /// SnmpTimeout;SnmpTimeout is null
        /// or
        /// SnmpRetries;SnmpRetries is null
        /// or
        /// DiscoveryRouterHops;DiscoveryRouterHops is null
        /// or
        /// MVDeviceOids;MVDeviceOids is null
        /// or
        /// DiscoveryUseAD;DiscoveryUseAD is null
        /// or
        /// DiscoveryResultsCount;DiscoveryResultsCount is null
        /// or
        /// EnableDeviceAnnouncement;EnableDeviceAnnouncement is null
        /// or
        /// PreferredDns;PreferredDns is null
        /// or
        /// EnableSDA;SdaFlag is null
        /// or
        /// EnableTestCert;EnableTestCert is null
        /// or
        /// JamServicesUri;JamServicesUri is null.
        /// </exception>
        public ConnectorConfigSettingsResults SetConnectorConfigurationSettings(ConnectorConfigurationSettings configSettings)
        {
            // ConnectorId is not guarded. A null ConnectorId removes that setting instead of
            // failing.
            Guard.ArgumentNotNull(configSettings, "ConfigKeys");
            Guard.ArgumentNotNullOrEmpty(configSettings.AskForWorkInterval, "AskForWorkInterval");
            Guard.ArgumentNotNullOrEmpty(configSettings.PostWorkResultInterval, "PostWorkResultInterval");
            Guard.ArgumentNotNullOrEmpty(configSettings.SnmpTimeout, "SnmpTimeout");
            Guard.ArgumentNotNullOrEmpty(configSettings.SnmpRetry, "SnmpRetries");
            Guard.ArgumentNotNull(configSettings.DiscoveryRouterHops, "DiscoveryRouterHops");
            Guard.ArgumentNotNull(configSettings.MVDeviceOids, "MVDeviceOids");
            Guard.ArgumentNotNull(configSettings.DiscoveryUseAD, "DiscoveryUseAD");
            Guard.ArgumentNotNull(configSettings.DiscoveryResultsCount, "DiscoveryResultsCount");
            Guard.ArgumentNotNull(configSettings.EnableDeviceAnnouncement, "EnableDeviceAnnouncement");
            Guard.ArgumentNotNull(configSettings.DnsPreferred, "PreferredDns");
            Guard.ArgumentNotNull(configSettings.SdaFlag, "EnableSDA");
            Guard.ArgumentNotNull(configSettings.EnableTestCert, "EnableTestCert");
            Guard.ArgumentNotNullOrEmpty(configSettings.JamServicesUri, "JamServicesUri");

            this.SetConfigItemNoFlush("AskForWorkInterval", configSettings.AskForWorkInterval);
            this.SetConfigItemNoFlush("PostWorkResultInterval", configSettings.PostWorkResultInterval);
            this.SetConfigItemNoFlush("SnmpTimeout", configSettings.SnmpTimeout);
            this.SetConfigItemNoFlush("SnmpRetries", configSettings.SnmpRetry);
            this.SetConfigItemNoFlush("ConnectorId", configSettings.ConnectorId);
            this.SetConfigItemNoFlush("DiscoveryRouterHops", configSettings.DiscoveryRouterHops);

            // The OID list is stored as a single XML-serialized string value.
            var mvExtensions = configSettings.MVDeviceOids.ToList();
            var mvExtensionsAsXml = mvExtensions.XmlSerialize();
            SetConfigItemNoFlush("MVDeviceOids", mvExtensionsAsXml);

            this.SetConfigItemNoFlush("DiscoveryUseAD", configSettings.DiscoveryUseAD.ToString());
            this.SetConfigItemNoFlush("DiscoveryResultsCount", configSettings.DiscoveryResultsCount);
            this.SetConfigItemNoFlush("EnableDeviceAnnouncement", configSettings.EnableDeviceAnnouncement.ToString());
            this.SetConfigItemNoFlush("PreferredDns", configSettings.DnsPreferred.ToString());
            this.SetConfigItemNoFlush("EnableSDA", configSettings.SdaFlag.ToString());
            this.SetConfigItemNoFlush("EnableTestCert", configSettings.EnableTestCert.ToString());
            this.SetConfigItemNoFlush("JamServicesUri", configSettings.JamServicesUri);

            // One flush after all the NoFlush calls writes every changed file once instead of once
            // per setting.
            this.Flush();

            // These are read after the flush so they reflect the stored overrides. The null
            // default means a missing override is not added to the settings.
            string customerSetAskForWorkInterval = this.GetConfigItem("CustomerSetAskForWorkInterval", null);
            string customerSetPostWorkResultInterval = this.GetConfigItem("CustomerSetPostWorkResultInterval", null);
            string customerSetSnmpRetry = this.GetConfigItem("CustomerSetSnmpRetries", null);
            string customerSetSnmpTimeout = this.GetConfigItem("CustomerSetSnmpTimeout", null);

            return new ConnectorConfigSettingsResults
                {
                    AskForWorkInterval = configSettings.AskForWorkInterval,
                    PostWorkResultInterval = configSettings.PostWorkResultInterval,
                    SnmpRetry = configSettings.SnmpRetry,
                    SnmpTimeout = configSettings.SnmpTimeout,
                    ConnectorId = configSettings.ConnectorId,
                    EnableDeviceAnnouncement = configSettings.EnableDeviceAnnouncement,
                    DnsPreferred = configSettings.DnsPreferred,
                    SdaFlag = configSettings.SdaFlag,
                    CustomerSetAskForWorkInterval = customerSetAskForWorkInterval,
                    CustomerSetPostWorkResultInterval = customerSetPostWorkResultInterval,
                    CustomerSetSnmpRetry = customerSetSnmpRetry,
                    CustomerSetSnmpTimeout = customerSetSnmpTimeout,
                    EnableTestCert = configSettings.EnableTestCert,
                    JamServicesUri = configSettings.JamServicesUri
                };
        }

        /// <summary>
        /// Removes the config file entries.
        /// </summary>
        /// <param name="entriesToRemove">The entries to remove.</param>
        public void RemoveConfigFileEntries(Collection<string> entriesToRemove)
        {
            Guard.ArgumentNotNull(entriesToRemove, "entriesToRemove");

            foreach (var settingEntry in entriesToRemove)
            {
                // A null value means remove. Each removal publishes its own change event before
                // the single flush.
                this.SetConfigItemNoFlush(settingEntry, null);
            }

            this.Flush();
        }

        /// <summary>
        /// Sets a config item.  This is allowed to set the specific entropy item.
        /// </summary>
        /// <param name="entropyItem">Name of the entropy item.</param>
        /// <param name="itemValue">The item value.</param>
        private void SetEntropyConfigItem(string entropyItem, string itemValue)
        {
            this.SetConfigItemNoFlush(entropyItem, itemValue);

            this.Flush();
        }

        /// <summary>
        /// Gets a config item without any client changes will save the file.  For internal use only, such as grabbing entropy for encryption.
        /// </summary>
        /// <param name="entropyItem">Name of the entropy item.</param>
        /// <param name="itemDefault">The item default.</param>
        /// <returns>The value for the item.</returns>
        private string GetEntropyConfigItem(string entropyItem, string itemDefault)
        {
            // returns default value if don't have a value
            var result = itemDefault;

            lock (syncRoot)
            {
                if (properties.ContainsSetting(entropyItem))
                {
                    result = properties.GetValue(entropyItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the config file into the connector configuration object.
        /// </summary>
        /// <returns>Success of the Load</returns>
        private bool Load()
        {
            var currentFile = ""; // for debug log
            var loaded = true;
            // tempProperties is replaced on every load, so it holds only what the files contain
            // right now.
            tempProperties = new ConfigHelper(AllConfigFiles);

            lock (syncRoot)
            {
                try
                {
                    // Load the XML files
                    foreach (var file in this.AllConfigFiles)
                    {
                        currentFile = file;
                        // Files are parsed in AllConfigFiles order. A failing file is logged
                        // and skipped so the other files still load.
                        try
                        {
                            LoadAndParseFile(currentFile);
                        }
                        catch (Exception ex)
                        {
                            Tracer.InfoMsg("Error loading a config file: " + currentFile, ex);
                            loaded = false;
                        }
                    }

                    // Merge the new properties with old properties
                    this.MergeProperties(tempProperties);
                }
                catch (Exception ex)
                {
                    Tracer.InfoMsg("Error loading a config file: " + currentFile, ex);
                    // Load failures are logged and reported as false; the constructor then
                    // avoids writing the files.
                    return false;
                }
            }

            return loaded;
        }

        /// <summary>
        /// Loads the and parses specific file.
        /// </summary>
        /// <param name="currentFile">The current file.</param>
        private void LoadAndParseFile(string currentFile)
        {
            var doc = new XmlDocument();

            // Up to 20 attempts at 500 ms each, about 10 seconds, cover files briefly locked by
            // another process. If every attempt fails, doc stays empty and the parse below throws,
            // which Load catches.
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    if (File.Exists(currentFile) == false)
                    {
                        Tracer.DebugMsg("Config file does not exist: " + currentFile);
                        // A missing file is not an error. It simply contributes no settings.
                        return;
                    }

                    doc.Load(currentFile);

                    Tracer.DebugMsg("Loaded Config file: " + currentFile);
                }
                catch (Exception ex)
                {
                    Tracer.DebugMsg("Config file [{0}] load exception", ex, currentFile);
                    System.Threading.Thread.Sleep(500);
                    continue;
                }

                break;
            }

            // Parsing is chosen by file-name suffix. A file that matches none of these is loaded
            // but adds nothing.
            if (currentFile.EndsWith(PrimaryFileName, StringComparison.Ordinal))
            {
                ParsePrimaryConfigKeys(doc);
            }
            else if (currentFile.EndsWith(EapDeviceLibFile, StringComparison.Ordinal) || currentFile.EndsWith(EapNetworkLibFile, StringComparison.Ordinal))
            {
                ParseEapConfigKeys(doc);
            }
            else if (currentFile.EndsWith(EapLogConfigFile, StringComparison.Ordinal))
            {
                ParseEapLogConfigKeys(doc, currentFile);
            }
            else if (currentFile.EndsWith(ConnectorServiceConfigFile, StringComparison.Ordinal) ||
                    currentFile.EndsWith(ConnectorMonitorConfigFile, StringComparison.Ordinal) ||
                    currentFile.EndsWith(ConnectorBaseConfigFile, StringComparison.Ordinal))
            {
                ParseLoggingConfigKeys(doc, currentFile);
            }
            else if (currentFile.EndsWith(CommunicationLibraryConfigFile, StringComparison.Ordinal))
            {
                // The communication library config holds both user settings and log4net sections,
                // so both parsers run over it.
                ParseCommConfigKeys(doc);

                ParseLoggingConfigKeys(doc, currentFile);
            }
        }

        /// <summary>
        /// Parses the primary config keys.
        /// </summary>
        /// <param name="doc">The XML document.</param>
        private void ParsePrimaryConfigKeys(XmlDocument doc)
        {
            var knownProperties = doc.DocumentElement.GetElementsByTagName("property");

            foreach (XmlElement element in knownProperties)
            {
                var name = element.GetAttribute("name");

                XmlNodeList propertyElements = element.GetElementsByTagName("value");
                // Only the first value element is used. A property without one throws, which
                // aborts the whole load.
                tempProperties.AddOrUpdateSetting(name, propertyElements[0].InnerText);
            }
        }

        /// <summary>
        /// Parses the eap config keys.
        /// </summary>
        /// <param name="doc">The doc.</param>
        private void ParseEapConfigKeys(XmlDocument doc)
        {
            // Don't instantiate the Eap....Settings here because it instantiates the CommConfigHelper and we don't want that yet (only CommLibraryConfig needed here).
            var knownProperties = doc.DocumentElement.GetElementsByTagName("add");

            foreach (XmlElement element in knownProperties)
            {
                var key = element.GetAttribute("key");
                var value = element.GetAttribute("value");

                tempProperties.AddOrUpdateSetting(key, value);
            }
        }

        /// <summary>
        /// Parses the EAP log config file key values.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="fileName">The file name.</param>
        private void ParseEapLogConfigKeys(XmlDocument doc, string fileName)
        {
            XmlElement root = doc.DocumentElement;
            var appenders = root.GetElementsByTagName("appender");

            // "appender" elements are unique, thus the unique key is their "name" value
            foreach (XmlElement appender in appenders)
            {
                try
                {
                    string key = appender.GetAttribute("name");

                    // A missing child element leaves null here, and GetAttribute then throws
                    // NullReferenceException. The catch below skips just that appender.
                    var maximumFileSizeElement = (XmlElement)appender.GetElementsByTagName("maximumFileSize")[0];
                    var maxSizeRollBackupsElement = (XmlElement)appender.GetElementsByTagName("maxSizeRollBackups")[0];

                    const string MaximumFileSize = "maximumFileSize";
                    var maxFileSizeUniqueKey = ConfigHelper.BuildUniqueSetting(key, MaximumFileSize);
                    string maxFileSizeValue = maximumFileSizeElement.GetAttribute("value");

                    const string MaxSizeRollBackups = "maxSizeRollBackups";
                    var maxRollBacksUniqueKey = ConfigHelper.BuildUniqueSetting(key, MaxSizeRollBackups);
                    string maxRollBacksValue = maxSizeRollBackupsElement.GetAttribute("value");

                    try
                    {
                        // CreateUniqueSettingKey adds no prefix for this file, so these keys carry
                        // only the appender part. Flush splits keys on '-' to recover the appender
                        // name (first part) and element name (last part).
                        tempProperties.AddOrUpdateSetting(CreateUniqueSettingKey(fileName, maxFileSizeUniqueKey), maxFileSizeValue);
                        tempProperties.AddOrUpdateSetting(CreateUniqueSettingKey(fileName, maxRollBacksUniqueKey), maxRollBacksValue);
                    }
                    catch (System.ArgumentNullException)
                    {
                        /* nothing to do with empty config entries */
                    }
                }
                catch (NullReferenceException ex)
                {
                    Tracer.InfoMsg("Error reading config section for appender " + appender.GetAttribute("name"), ex);
                }
            }

            var loggers = root.GetElementsByTagName("logger");

            // "logger" elements are unique, thus the unique key is their "name" value
            foreach (XmlElement logger in loggers)
            {
                try
                {
                    string key = logger.GetAttribute("name");

                    var levelElement = (XmlElement)logger.GetElementsByTagName("level")[0];

                    const string Level = "level";
                    var uniqueKey = ConfigHelper.BuildUniqueSetting(key, Level);
                    string value = levelElement.GetAttribute("value");

                    try
                    {
                        // Logger level keys are not file-prefixed, and each logger's name keeps
                        // them apart.
                        tempProperties.AddOrUpdateSetting(uniqueKey, value);
                    }
                    catch (System.ArgumentNullException)
                    {
                        /* nothing to do with empty config entries */
                    }
                }
                catch (NullReferenceException ex)
                {
                    Tracer.InfoMsg("Error reading config section for logger " + logger.GetAttribute("name"), ex);
                }
            }
        }

        /// <summary>
        /// Parses the service/monitor/base logging config keys.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="fileName">The file name.</param>
        private void ParseLoggingConfigKeys(XmlDocument doc, string fileName)
        {
            XmlElement root = doc.DocumentElement;
            var appenders = root.GetElementsByTagName("appender");

            // "appender" elements are unique, thus the unique key is their "name" value
            foreach (XmlElement appender in appenders)
            {
                try
                {
                    string key = appender.GetAttribute("name");

                    var maximumFileSizeEl = (XmlElement)appender.GetElementsByTagName("maximumFileSize")[0];
                    var maxSizeRollBackupsEl = (XmlElement)appender.GetElementsByTagName("maxSizeRollBackups")[0];

                    // Appenders without both size elements, such as console appenders, are skipped
                    // without logging.
                    if (maximumFileSizeEl == null || maxSizeRollBackupsEl == null)
                    {
                        continue;
                    }

                    const string MaximumFileSize = "maximumFileSize";
                    var maxFileSizeUniqueKey = ConfigHelper.BuildUniqueSetting(key, MaximumFileSize);
                    string maxFileSizeValue = maximumFileSizeEl.GetAttribute("value");

                    const string MaxSizeRollBackups = "maxSizeRollBackups";
                    var maxRollBacksUniqueKey = ConfigHelper.BuildUniqueSetting(key, MaxSizeRollBackups);
                    string maxRollBacksValue = maxSizeRollBackupsEl.GetAttribute("value");

                    try
                    {
                        tempProperties.AddOrUpdateSetting(
                            CreateUniqueSettingKey(fileName, maxFileSizeUniqueKey),
                            maxFileSizeValue);
                        tempProperties.AddOrUpdateSetting(
                            CreateUniqueSettingKey(fileName, maxRollBacksUniqueKey),
                            maxRollBacksValue);

                    }
                    catch (ArgumentNullException)
                    {
                        /* nothing to do with empty config entries */
                    }
                }
                catch (NullReferenceException ex)
                {
                    Tracer.InfoMsg("Error reading config section for appender " + appender.GetAttribute("name"), ex);
                }
            }

            // There is only one "root" element.
            try
            {
                var rootEl = (XmlElement)root.GetElementsByTagName("root")[0];
                var levelEl = rootEl["level"];

                // The root level is stored per file, for example "ServiceRollingFile-level" for
                // the service config. Flush sends any key ending in "level" to the root node for
                // these files.
                var uniqueKey = CreateUniqueSettingKey(fileName, "RollingFile-level");

                tempProperties.AddOrUpdateSetting(uniqueKey, levelEl.GetAttribute("value"));
            }
            catch (NullReferenceException ex)
            {
                Tracer.InfoMsg("Error reading config section for root logger.", ex);
            }
        }

        /// <summary>
        /// Parses the communication config keys.
        /// </summary>
        /// <param name="doc">The doc.</param>
        private void ParseCommConfigKeys(XmlDocument doc)
        {
            var knownProperties = doc.DocumentElement.GetElementsByTagName("setting");

            foreach (XmlElement element in knownProperties)
            {
                var name = element.GetAttribute("name");

                try
                {
                    var valueEl = (XmlElement)element.GetElementsByTagName("value")[0];

                    // Comm settings are stored under their own names without a file prefix, so
                    // they share one key space with the primary settings.
                    this.tempProperties.AddOrUpdateSetting(name, valueEl.InnerText);
                }
                catch (NullReferenceException ex)
                {
                    Tracer.InfoMsg("Error reading config section for comm setting " + element.GetAttribute("name"), ex);
                }
            }
        }

        /// <summary>
        /// Merges the properties.
        /// </summary>
        /// <param name="newList">The new list.</param>
        private void MergeProperties(ConfigHelper newList)
        {
            lock (syncRoot)
            {
                // Keys present now but missing from the fresh load get a null value, so the second
                // loop removes them and publishes the removal.
                foreach (var key in properties.Keys)
                {
                    var keyValue = key.Item2;

                    if (!newList.ContainsSetting(keyValue))
                    {
                        newList.AddOrUpdateSetting(keyValue, null);
                    }
                }

                foreach (var newKey in newList.Keys)
                {
                    var keyValue = newKey.Item2;
                    
                    // Every loaded key goes through the normal setter, so only changed values
                    // raise events. The files are not flushed here.
                    SetConfigItemNoFlush(keyValue, newList.GetValue(keyValue));
                }
            }
        }

        /// <summary>
        /// Flushes this instance.
        /// </summary>
        private void Flush()
        {
            lock (syncRoot)
            {
                foreach (var configFile in this.AllConfigFiles)
                {
                    // Only flush a file if it has changed since the last flush.
                    // Always flush the primary config because we know it's a DynamicDirectory config and not a Deployment directory config.
                    if (properties.NeedsFlush(configFile) || configFile == FullPrimaryFileName)
                    {
                        // Only the settings that belong to this file are passed to its writer.
                        var settingsToMerge = properties.FilterToFile(configFile);

                        try
                        {
                            var doc = new XmlDocument();

                            if (configFile.EndsWith(PrimaryFileName, StringComparison.Ordinal))
                            {
                                FlushPrimaryConfigFile(doc, settingsToMerge);
                            }
                            else if (configFile.EndsWith(EapDeviceLibFile, StringComparison.Ordinal) || configFile.EndsWith(EapNetworkLibFile, StringComparison.Ordinal))
                            {
                                FlushEapConfigFile(doc, settingsToMerge, configFile);
                            }
                            else if (configFile.EndsWith(EapLogConfigFile, StringComparison.Ordinal))
                            {
                                FlushEapLogConfigFile(doc, settingsToMerge, configFile);
                            }
                            else if (configFile.EndsWith(ConnectorServiceConfigFile, StringComparison.Ordinal) ||
                                configFile.EndsWith(ConnectorMonitorConfigFile, StringComparison.Ordinal) ||
                                configFile.EndsWith(ConnectorBaseConfigFile, StringComparison.Ordinal))
                            {
                                FlushLoggingConfigFile(doc, settingsToMerge, configFile);
                            }
                            else if (configFile.EndsWith(CommunicationLibraryConfigFile, StringComparison.Ordinal))
                            {
                                FlushCommConfigFile(doc, settingsToMerge, configFile);
                            }

                            // A file is marked flushed only when its writer did not throw. A
                            // failed file stays dirty and is tried again on the next flush.
                            properties.MarkFlushed(configFile);
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged and swallowed so one bad file does not stop the
                            // others from being written.
                            Tracer.InfoMsg("Exception caught while flushing config file", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the primary config file
        /// </summary>
        /// <param name="doc">The XML document.</param>
        /// <param name="settings">a ConnectorConfigSettings object to merge into the current settings.</param>
        private void FlushPrimaryConfigFile(XmlDocument doc, ConfigHelper settings)
        {
            // Only the root element carries the fms prefix and namespace; the property children
            // are created without a namespace.
            var configurationElement = doc.CreateElement(NS_PRE, "configuration", NS_URI);

            foreach (var key in settings.Keys)
            {
                var keyValue = key.Item2;

                var property = doc.CreateElement("property");
                // Names are passed through GetXmlFriendlyValue so they can sit in an attribute.
                property.SetAttribute("name", ConfigHelper.GetXmlFriendlyValue(keyValue));

                // type is required by the JAMC xml file
                var typeValue = doc.CreateElement("type");
                typeValue.InnerText = "String";

                var propertyValue = doc.CreateElement("value");
                // The value comes from this.properties, not from the filtered settings, so the
                // current value is always written.
                propertyValue.InnerText = this.properties.GetValue(keyValue);

                property.AppendChild(typeValue);
                property.AppendChild(propertyValue);
                configurationElement.AppendChild(property);
            }

            doc.AppendChild(configurationElement);

            // XmlTextWriter replaces the file completely. UTF8Encoding(true, true) writes a byte
            // order mark and throws on invalid characters.
            using (var writer = new XmlTextWriter(FullPrimaryFileName, new UTF8Encoding(true, true)))
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 4;
                doc.WriteTo(writer);
                writer.Flush();
            }
        }

        /// <summary>
        /// Flushes the configuration to the specified EAP file.
        /// </summary>
        /// <param name="doc">The XML document.</param>
        /// <param name="settings">The connector's config settings to merge into EAP.</param>
        /// <param name="file">The full path and file name of the EAP config file.</param>
        /// <exception cref="System.ArgumentException">Unable to update config file due to incorrect format: </exception>
        private void FlushEapConfigFile(XmlDocument doc, ConfigHelper settings, string file)
        {
            // Secondary files are edited in place: the file is reloaded and only matching
            // attributes change, so everything else in it is kept.
            doc.Load(file);

            // Get all the <add key="..." value="..." /> elements in the appSettings section.
            var elements = doc.SelectNodes("/configuration/appSettings/add");

            if (elements == null || elements.Count == 0)
            {
                // Flush catches this exception, so the file stays unmarked and is retried next
                // time.
                throw new ArgumentException("Unable to update config file due to incorrect format: ", file);
            }

            foreach (XmlNode element in elements)
            {
                if (element?.Attributes == null)
                {
                    throw new ArgumentException("Unable to update config file due to incorrect format: : ", file);
                }

                var key = element.Attributes["key"];
                if (key != null)
                {
                    string setting = key.Value;

                    // If we know the setting we should update, update it...
                    if (settings.ContainsSetting(setting))
                    {
                        // A matching element without a value attribute throws
                        // NullReferenceException, which Flush also catches. Keys not present in
                        // the file are ignored; no new entries are added.
                        element.Attributes["value"].Value = settings.GetValue(setting);
                    }
                }
            }

            try
            {
                // Clears a read-only attribute so Save can overwrite the file.
                File.SetAttributes(file, FileAttributes.Normal);

                doc.Save(file);

                Tracer.InfoMsg("Updated file: " + file + " with new settings.");
            }
            catch (UnauthorizedAccessException e)
            {
                // Access failures are swallowed here, so Flush still marks this file as flushed.
                Tracer.DebugMsg("Failed to update " + file + ": " + e.Message);
            }
        }

        private void FlushEapLogConfigFile(XmlDocument doc, ConfigHelper settings, string file)
        {
            doc.Load(file);

            var appenders = doc.SelectNodes("/log4net/appender");
            var loggers = doc.SelectNodes("/log4net/logger");

            // Both appender and logger sections must exist, even when only one kind of setting
            // changed.
            if (appenders == null || appenders.Count == 0 || loggers == null || loggers.Count == 0)
            {
                throw new ArgumentException("Unable to update config file due to incorrect format: ", file);
            }

            foreach (var key in settings.Keys)
            {
                var keyValue = key.Item2;

                string name = RemoveLevelSettingPrefix(file, keyValue.Split('-').First());
                string eapSettingName = keyValue.Split('-').Last();

                XmlNodeList saveFile;

                switch (eapSettingName)
                {
                    case "maximumFileSize":
                    case "maxSizeRollBackups":
                        saveFile = appenders;
                        break;
                    case "level":
                        saveFile = loggers;
                        break;
                    default:
                        // One unrecognised key aborts the update of the whole file; nothing is
                        // saved.
                        throw new ArgumentException("Unable to set config item " + keyValue + " in file. ", file);
                }
                    
                foreach (XmlNode node in saveFile)
                {
                    if (node?.Attributes == null)
                    {
                        throw new ArgumentException("Unable to update config file due to incorrect format: : ", file);
                    }

                    var attribute = node.Attributes["name"];
                    if (attribute != null && attribute.Value == name)
                    {
                        // The indexer returns the first child element with that name, or null, in
                        // which case the value is left as it was.
                        var element = node[eapSettingName];
                        if (element?.Attributes != null)
                        {
                            element.Attributes["value"].Value = settings.GetValue(keyValue);
                            // Only the first appender or logger with that name is updated.
                            break;
                        }
                    }
                }
            }

            try
            {
                File.SetAttributes(file, FileAttributes.Normal);

                doc.Save(file);

                Tracer.InfoMsg("Updated file: " + file + " with new settings.");
            }
            catch (UnauthorizedAccessException ex)
            {
                Tracer.InfoMsg("Failed to update " + file + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Flushes the specific connector logging config file.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="settings">The settings to update.</param>
        /// <param name="file">The file to save.</param>
        /// <exception cref="System.ArgumentException">Unable to update config file due to incorrect format: </exception>
        private void FlushLoggingConfigFile(XmlDocument doc, ConfigHelper settings, string file)
        {
            doc.Load(file);

            var appenders = doc.SelectNodes("/configuration/log4net/appender");
            var rootNode = doc.SelectSingleNode("/configuration/log4net/root");

            if (appenders == null || appenders.Count == 0 || rootNode == null)
            {
                throw new ArgumentException("Unable to update config file due to incorrect format: ", file);
            }

            foreach (var key in settings.Keys)
            {
                var keyValue = key.Item2;

                string name = RemoveLevelSettingPrefix(file, keyValue.Split('-').First());
                string eapSettingName = keyValue.Split('-').Last();

                switch (eapSettingName)
                {
                    case "maximumFileSize":
                    case "maxSizeRollBackups":

                        // find the right key
                        foreach (XmlNode node in appenders)
                        {
                            if (node?.Attributes == null)
                            {
                                throw new ArgumentException("Unable to update config file due to incorrect format: : ", file);
                            }

                            var attribute = node.Attributes["name"];
                            if (attribute != null && attribute.Value == name)
                            {
                                var element = node[eapSettingName];
                                if (element?.Attributes != null)
                                {
                                    element.Attributes["value"].Value = settings.GetValue(keyValue);
                                    break;
                                }
                            }
                        }

                        break;

                    case "level":
                            
                        // found the right key
                        rootNode["level"].Attributes["value"].Value = settings.GetValue(keyValue);

                        break;

                    default:

                        throw new ArgumentException("Unable to set config item " + keyValue + " in file. ", file);
                }
            }

            try
            {
                File.SetAttributes(file, FileAttributes.Normal);

                doc.Save(file);

                Tracer.InfoMsg("Updated file: " + file + " with new settings.");
            }
            catch (UnauthorizedAccessException ex)
            {
                Tracer.InfoMsg("Failed to update " + file + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Changes the UNIQUE setting name to a setting name that the EAP/Comm code will recognize.
        /// </summary>
        /// <param name="file">The JAMC connector config file name that this setting is contained in.</param>
        /// <param name="loggerName">The EAP or IXVEVO logging name of the logger.</param>
        /// <returns>The restored settings name.</returns>
        private static string RemoveLevelSettingPrefix(string file, string loggerName)
        {
            // The setting keys in the connector config are UNIQUE and need to be changed to the actual EAP/Comm logging name
            if (file.EndsWith(ConnectorServiceConfigFile, StringComparison.Ordinal))
            {
                // This reverses CreateUniqueSettingKey. "ServiceRollingFile" becomes "RollingFile"
                // again so it matches the appender name attribute in the file.
                loggerName = loggerName.Replace("Service", "");
            }
            if (file.EndsWith(ConnectorBaseConfigFile, StringComparison.Ordinal))
            {
                loggerName = loggerName.Replace("Base", "");
            }
            if (file.EndsWith(ConnectorMonitorConfigFile, StringComparison.Ordinal))
            {
                loggerName = loggerName.Replace("Monitor", "");
            }
            if (file.EndsWith(CommunicationLibraryConfigFile, StringComparison.Ordinal))
            {
                loggerName = loggerName.Replace("Communication", "");
            }

            return loggerName;
        }

        /// <summary>
        /// Makes the EAP/Comm allowable new name unique for the connectors set of logger configs.
        /// </summary>
        /// <param name="file">The connector config file name that this setting is contained in.</param>
        /// <param name="setting">The setting name for EAP/Comm.</param>
        /// <returns>The unique Service/Base/Monitor setting name for the JAMC config file.</returns>
        private static string CreateUniqueSettingKey(string file, string setting)
        {
            var uniqSetting = setting;

            if (file.EndsWith(ConnectorServiceConfigFile, StringComparison.Ordinal))
            {
                // These prefixes keep the same appender name in the service, base, monitor and
                // communication configs from clashing in one key set. For example, "RollingFile"
                // in the service config becomes "ServiceRollingFile".
                uniqSetting = "Service" + uniqSetting;
            }
            if (file.EndsWith(ConnectorBaseConfigFile, StringComparison.Ordinal))
            {
                uniqSetting = "Base" + uniqSetting;
            }
            if (file.EndsWith(ConnectorMonitorConfigFile, StringComparison.Ordinal))
            {
                uniqSetting = "Monitor" + uniqSetting;
            }
            if (file.EndsWith(CommunicationLibraryConfigFile, StringComparison.Ordinal))
            {
                uniqSetting = "Communication" + uniqSetting;
            }

            return uniqSetting;
        }

        /// <summary>
        /// Flushes the comm configuration to the specified communication file.
        /// </summary>
        /// <param name="doc">The XML document.</param>
        /// <param name="settings">The connector's config settings to merge into CommLib.dll.config.</param>
        /// <param name="file">The full path and file name of the File config file.</param>
        /// <exception cref="System.ArgumentException">Unable to update config file due to incorrect format: </exception>
        private void FlushCommConfigFile(XmlDocument doc, ConfigHelper settings, string file)
        {
            doc.Load(file);

            var elements = doc.SelectNodes("/configuration/userSettings/IXVEVO.Fms.CommunicationLibrary.Settings/setting");
            var appenders = doc.SelectNodes("/configuration/log4net/appender");
            var rootNode = doc.SelectSingleNode("/configuration/log4net/root/level");

            // The comm file must contain user settings, appenders and a root level with attributes
            // before any edit is made.
            if (appenders == null || appenders.Count == 0 || elements == null || elements.Count == 0 || rootNode?.Attributes == null)
            {
                throw new ArgumentException("Unable to update config file due to incorrect format: ", file);
            }

            foreach (var key in settings.Keys)
            {
                var keyValue = key.Item2;

                string name = RemoveLevelSettingPrefix(file, keyValue.Split('-').First());
                string commSettingName = keyValue.Split('-').Last();

                switch (commSettingName)
                {
                    case "DefaultTimeoutMilliseconds":
                    case "DefaultNumberRetries":
                    case "DefaultPingTimeoutMilliseconds":

                        // find the right key
                        foreach (XmlNode node in elements)
                        {
                            // Comm settings are matched on their own name only. A setting element
                            // without a name attribute throws, and Flush catches it.
                            if (node.Attributes["name"].Value == commSettingName)
                            {
                                // The value is written as element text, not as an attribute,
                                // matching how ParseCommConfigKeys reads it.
                                node["value"].InnerText = settings.GetValue(keyValue);
                                break;
                            }
                        }

                        break;

                    case "maximumFileSize":
                    case "maxSizeRollBackups":

                        // find the right key
                        foreach (XmlNode node in appenders)
                        {
                            if (node?.Attributes == null)
                            {
                                throw new ArgumentException("Unable to update config file due to incorrect format: : ", file);
                            }

                            var attribute = node.Attributes["name"];
                            if (attribute != null && attribute.Value == name)
                            {
                                var element = node[commSettingName];
                                if (element?.Attributes != null)
                                {
                                    element.Attributes["value"].Value = settings.GetValue(keyValue);
                                    break;
                                }
                            }
                        }

                        break;

                    case "level":

                        // found the right key
                        rootNode.Attributes["value"].Value = settings.GetValue(keyValue);

                        break;

                    default:

                        throw new ArgumentException("Unable to set config item " + keyValue + " in file. ", file);
                }
            }

            try
            {
                File.SetAttributes(file, FileAttributes.Normal);

                doc.Save(file);

                Tracer.InfoMsg("Updated file: " + file + " with new settings.");
            }
            catch (UnauthorizedAccessException e)
            {
                Tracer.InfoMsg("Failed to update " + file + ": " + e.Message);
            }
        }

        /// <summary>
        /// Dispose object members.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose object members.
        /// </summary>
        /// <param name="disposing">
        /// If set to <c>true</c> dispose method was called explicitly.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Release all resources here
            if (disposing)
            {
                if (cancellationTokenSource != null)
                {
                    // The token source is cancelled before it is disposed, then set to null so a
                    // second Dispose does nothing.
                    cancellationTokenSource.Cancel();
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                // Clearing the singleton makes the next Instance call build a fresh object that
                // reloads all files.
                instance = null;
            }
        }

        /// <summary>
        /// Gets the config item, or null when it is not set; nothing is added to the settings.
        /// </summary>
        public string GetConfigItem(string itemName)
        {
            return this.GetConfigItem(itemName, null, false);
        }
    }
}
