namespace IXVEVO.Fms.Connector.Monitor.Settings
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using Common.Diagnostic;
    using log4net;
    using log4net.Repository.Hierarchy;
    using Common.Utility;
    using File;

    /// <summary>
    /// Defines the settings subsystem.
    /// </summary>
    internal class Settings : ISettings
    {
        /// <summary>
        /// This property holds the tracer.
        /// </summary>
        private static readonly ITracer Tracer =
            InstrumentationFactory.CreateTracer(typeof(Settings));

        /// <summary>
        /// This property holds the settings file name constant.
        /// </summary>
        private const string SettingsFileName = "IXVEVO.Fms.Connector.Monitor.Settings.xml";

        /// <summary>
        /// This property holds the full path of the settings file.
        /// </summary>
        private readonly string settingsFileFullPath;

        /// <summary>
        /// This property holds the initializer.
        /// </summary>
        private readonly byte[] initializer;

        /// <summary>
        /// This property holds the file.
        /// </summary>
        private readonly IFile itsFile;

        /// <summary>
        /// Initializes a new instance of the Settings class.
        /// </summary>
        /// <param name="directory">Allows file system access to directories.</param>
        /// <param name="environment">Allows access and querying the system environment.</param>
        /// <param name="file">Allows file system access to files.</param>
        /// <param name="path">Allows manipulation of file and directory paths.</param>
        public Settings(IDirectory directory, IEnvironment environment, IFile file, IPath path)
        {
            itsFile = file;

            // Compute the settings directory.
            var settingsDirectory = path.Combine(environment.GetLocalApplicationDataFolder(), "IXVEVO", "JamcMonitor");
            // The settings directory sits under the local application data folder of the account
            // running the service, and it is created on first use.
            if (!itsFile.DirectoryExists(settingsDirectory))
            {
                // Create it since it does not exist.
                directory.CreateDirectory(settingsDirectory);
            }

            // Compute the settings file full path.
            settingsFileFullPath = path.Combine(settingsDirectory, SettingsFileName);

            // If the file exists, then read the initializer.
            if (itsFile.Exists(settingsFileFullPath))
            {
                // An existing file keeps its stored entropy, so values protected earlier can still
                // be decrypted after a restart.
                string initializerString = InternalRead(existingDocument =>
                                                        existingDocument?.Root?.Elements("Setting")
                                                                         .Where(element =>
                                                                                (string)
                                                                                element.Element("Name") ==
                                                                                "Initializer")
                                                                         .Select(element => element.Element("Value"))
                                                                         .FirstOrDefault()?.Value);

                // If value is not empty,
                if (!string.IsNullOrEmpty(initializerString))
                {
                    // Decode it into the initializer.
                    initializer = Convert.FromBase64String(initializerString);
                    // A file that is missing an Initializer, or has an empty one, falls through
                    // and is overwritten by a new document, which loses every other setting in it.
                    return;
                }
            }

            // Create some random entropy.
            initializer = CreateRandomEntropy();

            // Create a new XDocument.
            var newDocument = new XDocument(new XComment("Created " + DateTime.UtcNow.ToString("u", CultureInfo.CurrentCulture)),
                new XElement("Settings",
                             new XElement("Setting",
                                          new XElement("Name", "Initializer"),
                                          new XElement("Value", Convert.ToBase64String(initializer)))));
            // The new file holds only the Base64 text of the 32-byte entropy, which is 44
            // characters.
            newDocument.Save(settingsFileFullPath);
        }

        /// <summary>
        /// This method reads a protected setting.
        /// </summary>
        /// <param name="setting">Setting to return.</param>
        /// <param name="id">Owner of the setting.</param>
        /// <returns>Protected setting or null if the setting does not exist.</returns>
        public string ProtectedRead(
            [SuppressMessage("Microsoft.Design",
                             "CA1062:Validate arguments of public methods")]string setting,
            [SuppressMessage("Microsoft.Design",
                             "CA1062:Validate arguments of public methods")]string id)
        {
            // A protected lookup must match both the Id attribute and the Name, while a plain Read
            // matches on Name alone.
            string value = InternalRead(doc =>
                                        doc.Root?.Elements("Setting")
                                            .Where(element => (string)element.Attribute("Id") == id && (string)element.Element("Name") == setting)
                                            .Select(element => element.Element("Value"))
                                            .FirstOrDefault()?.Value);

            // Only decrypt if value is not null.
            if (value != null)
            {
                var datablob = Convert.FromBase64String(value);
                // DPAPI with CurrentUser scope means only the same Windows account, using the same
                // entropy, can decrypt the value. Otherwise Unprotect throws.
                var decrypted = ProtectedData.Unprotect(datablob,
                    this.initializer,
                    DataProtectionScope.CurrentUser);
                value = Encoding.UTF8.GetString(decrypted);
            }

            return value;
        }

        /// <summary>
        /// This method saves a protected setting.
        /// </summary>
        /// <param name="setting">Setting to save.</param>
        /// <param name="value">Value of the setting.</param>
        /// <param name="id">Owner of the setting.</param>
        public void ProtectedSave(
            [SuppressMessage("Microsoft.Design",
                             "CA1062:Validate arguments of public methods")]string setting,
            string value, string id)
        {
            XDocument doc;
            // Nothing is written when the settings file is missing or has no root element. The
            // call returns without any error.
            if (!LoadSettingsXml(setting, out doc))
            {
                return;
            }

            if (doc == null)
            {
                return;
            }
            
            var foundValueItems = doc.Root?.Elements("Setting")
                .Where(element => (string)element.Element("Name") == setting)
                .Select(element => element.Element("Value"))
                .ToList();
            // All elements with this name are updated, whatever their Id is. The Id is only used
            // when a new element is added.
            if (foundValueItems.Any())
            {
                // Make all of them the same.
                foreach (var element in foundValueItems)
                {
                    // Protect is called once per element, and because DPAPI adds randomness,
                    // duplicates end up with different ciphertexts that decrypt to the same value.
                    element.Value = Convert.ToBase64String(
                        ProtectedData.Protect(
                            Encoding.UTF8.GetBytes(value),
                            initializer,
                            DataProtectionScope.CurrentUser));
                }
            }
            else
            {
                // The Created attribute, in UTC ticks, makes this entry a candidate for
                // PurgeExpiredSettings. Plain Save entries do not carry it and never expire.
                var newDocument = new XElement("Setting", new XAttribute("Created", DateTime.UtcNow.Ticks),
                                                          new XAttribute("Id", id),
                                                          new XElement("Name", setting), 
                                                          new XElement("Value",
                                                                       Convert.ToBase64String(
                                                                           ProtectedData.Protect(
                                                                               Encoding.UTF8.GetBytes(value),
                                                                               initializer,
                                                                               DataProtectionScope.CurrentUser))));
                doc.Element("Settings")?.Add(newDocument);
            }

            // Write the file.
            doc.Save(settingsFileFullPath);
        }

        /// <summary>
        /// This method purges expired settings.
        /// </summary>
        public void PurgeExpiredSettings()
        {
            if (!itsFile.Exists(settingsFileFullPath))
            {
                return;
            }

            // Get the current ticks.
            long now = DateTime.UtcNow.Ticks;

            // Expiry is read as a count of ticks. A value that fails to parse falls back to 24
            // hours, which is 24 * 3600 * 10^7 = 864000000000.
            string expirationTimeSpanString = Read("Expiry");
            long expirationTimeSpan = 864000000000;  // 24 hours in ticks.
            if (expirationTimeSpanString != null &&
                !long.TryParse(expirationTimeSpanString,
                               out expirationTimeSpan))
            {
                // A failed TryParse sets the out value to 0, so the default has to be assigned
                // again here.
                expirationTimeSpan = 864000000000;
            }

            // Load the document.
            var document = XDocument.Load(settingsFileFullPath);

            // Enumerate the document.
            var toRemove = (from element in document.Root?.Elements("Setting")
                            where SettingExpired(expirationTimeSpan, now, element)
                            select element).ToList();

            Settings.Tracer.DebugMsg(
                "source=Settings, request=Purge, message=Found " + toRemove.Count + " expired settings to remove.");
            // The matches are collected into a list before any are removed, so the elements are
            // not changed while the query enumerates them.
            toRemove.ForEach(e =>
                             {
                                 Settings.Tracer.InfoMsg(
                                     "source=Settings, request=Purge, message=Removing element name=" +
                                     e.Elements("Name").FirstOrDefault()?.Value);
                                 e.Remove();
                             });
            document.Save(settingsFileFullPath);
        }

        /// <summary>
        /// This method reads the setting.
        /// </summary>
        /// <param name="setting">Setting to read.</param>
        /// <returns>Setting value.</returns>
        public string Read([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]string setting)
        {
            // Validate arguments.
            if (string.IsNullOrEmpty(setting))
            {
                throw new ArgumentException("Required argument is null or empty", nameof(setting));
            }

            // The DPAPI entropy is blocked from plain reads. The check ignores case, but the
            // stored name is matched exactly.
            if (setting.Equals("Initializer", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Cannot read setting 'Initialize' from this method", nameof(setting));
            }

            // Read it internally.
            return InternalRead(doc => doc?.Root?.Elements("Setting")
                        .Where(element => (string)element.Element("Name") == setting)
                        .Select(element => element.Element("Value"))
                        .FirstOrDefault()?.Value);
        }

        /// <summary>
        /// This method saves the setting.
        /// </summary>
        /// <param name="setting">Setting to save.</param>
        /// <param name="value">Value of the setting.</param>
        public void Save([SuppressMessage("Microsoft.Design", 
                             "CA1062:Validate arguments of public methods")]string setting, string value)
        {
            XDocument doc;
            if (!LoadSettingsXml(setting, out doc))
            {
                return;
            }

            if (doc == null)
            {
                return;
            }
            
            var foundValueItems = doc.Root?.Elements("Setting")
                .Where(element => (string)element.Element("Name") == setting)
                .Select(element => element.Element("Value"))
                .ToList();
            if (foundValueItems.Any())
            {
                // Make all of them the same.
                foreach (var element in foundValueItems)
                {
                    // The value is stored as plain text, and only ProtectedSave encrypts.
                    element.Value = value;
                }
            }
            else
            {
                // Entries from plain Save carry no Created attribute, so the purge never removes
                // them.
                var newDocument = new XElement("Setting", 
                                               new XElement("Name", setting), 
                                               new XElement("Value", value));
                doc.Element("Settings")?.Add(newDocument);
            }

            // Write the file.
            doc.Save(settingsFileFullPath);
        }

        #region Private methods
        /// <summary>
        /// This method creates a random entropy constant.
        /// </summary>
        /// <returns>Entropy constant.</returns>
        private static byte[] CreateRandomEntropy()
        {
            // 32 bytes of cryptographic randomness are used as DPAPI optional entropy, not as a
            // key.
            var randomEntropy = new byte[32];
            using (var randomNumberGenerator = new RNGCryptoServiceProvider())
			{
                // Use the PRNG to fill the byte array.
				randomNumberGenerator.GetBytes(randomEntropy);
			}

            return randomEntropy;
        }

		/// <summary>
		/// This method internally reads a setting.
		/// </summary>
		/// <param name="selector">Selector.</param>
		/// <returns>String setting.</returns>
		private string InternalRead(Func<XDocument, string> selector)
		{
			if (!itsFile.Exists(settingsFileFullPath))
			{
				return null;
			}

			var document = XDocument.Load(settingsFileFullPath);
			// The file is loaded again on every read, so a call may throw if the XML is malformed.
			return document.Root != null ? selector(document) : null;
		}

		/// <summary>
		/// This method loads the settings file.
		/// </summary>
		/// <param name="setting">Setting name that is being used for lookup.</param>
		/// <param name="doc">Doc on return of the routine.</param>
		/// <returns>True if operation succeeded, false otherwise.</returns>
		private bool LoadSettingsXml(string setting, out XDocument doc)
		{
			// Validate arguments.
			if (setting.Equals("Initializer", StringComparison.OrdinalIgnoreCase))
			{
				// This check blocks writes that would replace the entropy, because that would make
				// every protected value unreadable.
				throw new ArgumentException("Cannot read setting", nameof(setting));
			}

			doc = null;
			if (!itsFile.Exists(settingsFileFullPath))
			{
				return false;
			}

			doc = XDocument.Load(settingsFileFullPath);
			return doc.Root != null;
		}

		/// <summary>
		/// This method determines if a setting has expired.
		/// </summary>
		/// <param name="expiry">Expiry.</param>
		/// <param name="now">The ticks in UTC.</param>
		/// <param name="element">Element to test.</param>
		/// <returns>True if the element is expired, false otherwise.</returns>
		private static bool SettingExpired(long expiry, long now, XElement element)
		{
			// Default answer.
			bool expired = false;

			// The name is read only for logging. A Setting element without a Name is still checked
			// for expiry.
			string elementName = element.Elements("Name").FirstOrDefault()?.Value;
            
			// For diagnostics.
			Settings.Tracer.DebugMsg(
				"source=Settings, request=SettingExpired, message=Checking settings expiration for element name=" +
				elementName);

			// Get the created time.
			var createdTime = element.Attribute("Created")?.Value;

			// If the time is not found,
			if (string.IsNullOrEmpty(createdTime))
			{
				// Nothing to do.
				return false;
			}

			// Compute how long the element has existed.
			expired = (now - long.Parse(createdTime, CultureInfo.InvariantCulture) > expiry);
			// Expiry is strict: an entry whose age equals the time span exactly is kept.
			if (expired)
			{
				Settings.Tracer.DebugMsg(
					"source=Settings, request=SettingExpired, message=Element name=" + elementName + " has expired.");
			}

			return expired;
		}

		#endregion
	}
}
