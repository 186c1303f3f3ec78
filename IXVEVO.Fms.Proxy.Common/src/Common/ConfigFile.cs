/*
 * Keeps string settings in an in-memory dictionary mirrored to one XML file in the dynamic config
 * directory, normally reached through the lazily created Instance singleton. The constructor loads
 * the file, makes sure a random entropy item exists, builds the Encryption helper from it, then
 * starts a static FileSystemWatcher. Every write rewrites the whole file through Flush, and every
 * watched change reloads the file and raises Changed. A single static lock, syncRoot, guards the
 * dictionary, the file and singleton creation; being re-entrant, it lets GetConfigItem call
 * SetConfigItem while already holding it.
 */
using IXVEVO.Fms.Common.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml;

namespace IXVEVO.Fms.Proxy.Common
{
    public sealed class ConfigFile : IConfigFile
    {
        const string NS_URI = "www.hp.com/schemas/fms/proxy/config/2012/03/13";
        const string NS_PRE = "fms";
        const string NAMESPACE = "IXVEVO.JAMC";
        const string CONFIGFILENAME = "Config";
        const string FILE_EXTENSION = "xml";
        /// <summary>
        /// Full path set by Load on each call; Flush writes to whatever path the last Load set.
        /// </summary>
        string filename;
        string baseFilename;
        /// <summary>
        /// Maps item name to raw stored text; encrypted items hold protected text, and a later
        /// duplicate name in the file overwrites an earlier one.
        /// </summary>
        Dictionary<string, string> properties;
        Encryption encryption;

        public event EventHandler Changed;

        /// <summary>
        /// Load must run first so that filename is set before the entropy item is flushed, and so
        /// that an existing entropy is found rather than regenerated.
        /// </summary>
        public ConfigFile()
        {
            string entropy = null;
            //
            // Initialize class members
            //
            this.baseFilename = NAMESPACE + "." + CONFIGFILENAME + "." + FILE_EXTENSION;
            this.properties = new Dictionary<string, string>();

            //
            // Load the config file parameters
            //

            if (!this.Load())
            {
                throw new InvalidOperationException("The configuration file could not be read.");
            }

            //Initialize the encryption class.
            if (!this.IsConfigItemExist(ConfigFilePropertyNames.InternalGeneratedEntropy))
            {
                // The entropy is created only when absent and written through the private setter,
                // because the public SetConfigItem ignores this item name.
                SetEntropyConfigItem(ConfigFilePropertyNames.InternalGeneratedEntropy, Convert.ToBase64String(Encryption.GenerateRandomEntropy()));
            }
            entropy = GetEntropyConfigItem(ConfigFilePropertyNames.InternalGeneratedEntropy, null);
            // Built only after the entropy exists; GetDecryptedConfigItem and
            // SetEncryptedConfigItem both go through this instance.
            this.encryption = new Encryption(entropy);

            //
            // Watch the config file directory for changes
            //

            watcher = new FileSystemWatcher(DirectoryFinder.GetDynamicConfigDirectory(), "*." + FILE_EXTENSION);
            // The filter matches every .xml file in the directory, so a change to any of them,
            // including this object's own Flush writes, triggers a reload.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
            watcher.Changed += new FileSystemEventHandler(this.OnChanged);
            watcher.Created += new FileSystemEventHandler(this.OnChanged);
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Runs on a watcher thread; Load's result is ignored, so a failed reload keeps the
        /// previous values and still raises Changed.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            Load();

            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
        }

        public string GetConfigItem(string itemName, string itemDefault)
        {
            return GetConfigItem(itemName, itemDefault, true);
        }

        public string GetConfigItem(string itemName, string itemDefault, bool addDefaultToSettings)
        {
            // The entropy item is hidden from callers: reads get their default back and writes are
            // ignored.
            if (ConfigFilePropertyNames.InternalGeneratedEntropy == itemName)
            {
                return itemDefault;
            }
            string val = itemDefault;
            lock (syncRoot)
            {
                // A missing item with a non-null default and addDefaultToSettings true is written
                // to the file, for example Version's "0.1.2"; the nested lock in SetConfigItem is
                // re-entered by the same thread.
                if (this.properties.ContainsKey(itemName))
                {
                    val = this.properties[itemName];
                }
                else if (addDefaultToSettings && itemDefault != null)
                {
                    // Set the new value
                    SetConfigItem(itemName, itemDefault);
                }
            }

            return val;
        }

        public string GetDecryptedConfigItem(string item, string itemDefault, bool addDefaultToSettings)
        {
            string output = null;
            // The default also passes through Unprotect, so a non-null default must already be
            // protected text; with a null default an absent item returns null.
            string value = this.GetConfigItem(item, itemDefault, addDefaultToSettings);
            if (value != null)
            {
                output = this.encryption.Unprotect(value);
            }
            return output;
        }

        public void SetConfigItem(string itemName, string itemValue)
        {
            if (ConfigFilePropertyNames.InternalGeneratedEntropy == itemName)
            {
                return;
            }
            lock (syncRoot)
            {
                // A null value removes the item; Flush still runs even when nothing changed, such
                // as when removing an absent item.
                if (this.properties.ContainsKey(itemName))
                {
                    if (itemValue != null)
                    {
                        this.properties[itemName] = itemValue;
                    }
                    else
                    {
                        this.properties.Remove(itemName);
                    }
                }
                else if (itemValue != null)
                {
                    this.properties.Add(itemName, itemValue);
                }

                // Flushing inside the lock keeps the file in step with the dictionary when several
                // threads write.
                Flush();
            }
        }

        public void SetEncryptedConfigItem(string itemName, string itemValue)
        {
            string output = null;
            if (itemValue != null)
            {
                output = this.encryption.Protect(itemValue);
            }
            this.SetConfigItem(itemName, output);
        }

        public bool IsConfigItemExist(string itemName)
        {
            lock (syncRoot)
            {
                return this.properties.ContainsKey(itemName);
            }
        }

        /// <summary>
        /// Unlike SetConfigItem, a null value never removes the item and the entropy name is not
        /// filtered out.
        /// </summary>
        private void SetEntropyConfigItem(string itemName, string itemValue)
        {
            lock (syncRoot)
            {
                if (this.properties.ContainsKey(itemName))
                {
                    if (itemValue != null)
                    {
                        this.properties[itemName] = itemValue;
                    }
                }
                else if (itemValue != null)
                {
                    this.properties.Add(itemName, itemValue);
                }

                Flush();
            }
        }

        /// <summary>
        /// Reads the entropy item directly, bypassing the filter in GetConfigItem, and never writes
        /// a default.
        /// </summary>
        private string GetEntropyConfigItem(string itemName, string itemDefault)
        {
            string val = itemDefault;

            lock (syncRoot)
            {
                if (this.properties.ContainsKey(itemName))
                {
                    val = this.properties[itemName];
                }
            }
            return val;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool Load()
        {
            lock (syncRoot)
            {
                try
                {
                    this.filename = DirectoryFinder.GetDynamicConfigDirectory(this.baseFilename);
                    if (File.Exists(this.filename))
                    {
                        XmlDocument document = new XmlDocument();
                        // A null XmlResolver stops the document from resolving external resources
                        // such as DTDs.
                        document.XmlResolver = null;

                        //
                        // Try to load the file 2 times in the event the file is 
                        // being accessed by another app (delay and try again).
                        //

                        for (int i = 0; i < 2; ++i)
                        {
                            try
                            {
                                // The dictionary is cleared only after a successful parse; if both
                                // attempts throw IOException, the document stays empty,
                                // DocumentElement is null, and the step below throws into the
                                // outer catch as a failed load.
                                document.Load(this.filename);
                                this.properties.Clear();
                                break;
                            }
                            catch (IOException)
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                        }

                        XmlElement root = document.DocumentElement;
                        // Flush writes these property elements without a namespace under the
                        // namespaced root, which is the shape read back here.
                        XmlNodeList properties = root.GetElementsByTagName("property");
                        foreach (XmlElement property in properties)
                        {
                            string name = property.GetAttribute("name");
                            XmlNodeList values = property.GetElementsByTagName("value");

                            if (!this.properties.ContainsKey(name))
                            {
                                // Only the first value element is used; a property without one
                                // throws and fails the whole load.
                                this.properties.Add(name, values[0].InnerText);
                            }
                            else
                            {
                                this.properties[name] = values[0].InnerText;
                            }
                        }
                    }
                    else
                    {
                        // A missing file is not an error: the dictionary keeps what it held, empty
                        // on first construction, and the next Flush creates the file.
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Every failure is swallowed and reported as a failed load, so a corrupt file
                    // leaves earlier values in place.
                    return false;
                }
            }

            return true;
        }

        private void Flush()
        {
            lock (syncRoot)
            {
                // Create XML document
                XmlDocument document = new XmlDocument();

                XmlElement root = document.CreateElement(NS_PRE, "configuration", NS_URI);
                // The whole file is regenerated from the dictionary on every flush, one property
                // per key, each typed as String.
                foreach (string key in this.properties.Keys)
                {
                    XmlElement property = document.CreateElement("property"); property.SetAttribute("name", key);
                    XmlElement type = document.CreateElement("type"); type.InnerText = "String";
                    XmlElement value = document.CreateElement("value"); value.InnerText = this.properties[key];
                    property.AppendChild(type); property.AppendChild(value);
                    root.AppendChild(property);
                }
                document.AppendChild(root);

                // UTF-8 with a byte-order mark; throwOnInvalidBytes makes the write throw on text
                // that cannot be encoded, such as a lone surrogate, and that exception reaches the
                // setter's caller.
                using (XmlTextWriter writer = new XmlTextWriter(this.filename, new UTF8Encoding(true /* emitIdentifier */, true /* throwOnInvalidBytes */)))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;
                    document.WriteTo(writer);
                }
            }
        }

        /// <summary>
        /// Volatile so that a thread skipping the lock sees a fully constructed instance.
        /// </summary>
        private static volatile ConfigFile instance;

        public static ConfigFile Instance
        {
            get
            {
                /// For better performance, the 'lock' statement will not be executed if instance is not empty
                if (instance == null)
                {
                    /// This sequence of actions guarantees a thread-safe operation,
                    /// which is what will ensure only one type of instance to be
                    /// returned by this method.
                    lock (syncRoot)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each constructing an instance.
                        if (instance == null)
                        {
                            // If the constructor throws InvalidOperationException, instance stays
                            // null, so a later call tries again.
                            instance = new ConfigFile();
                        }
                    }
                }
                return instance;
            }
        }

        //dynamic config changed event handler 
        private static FileSystemWatcher watcher;

        /// <summary>
        /// Shared by every instance and by Instance, so one lock serializes all reads, writes,
        /// loads, flushes and singleton creation.
        /// </summary>
        private static object syncRoot = new object();
    }
}
