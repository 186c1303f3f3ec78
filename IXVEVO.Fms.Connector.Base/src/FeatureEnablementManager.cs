namespace IXVEVO.Fms.Connector.Base {
    using System;
    using System.Collections.Generic;
    using Common.Utility;
    using LiteDB;
    using System.Linq;
    using Common.Diagnostic;
    using FeatureEnablement;
    using Common.Utility.FeatureEnablement;

    /// <summary>
    /// Stores and retrieves FeatureEnablement data for the Connector.
    /// </summary>
    public class FeatureEnablementManager : IFeatureEnablementManager {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(FeatureEnablementManager));

        /// <summary>
        /// The list of our data store settings.
        /// </summary>
        private List<FeatureSetting> featureSettings;

        /// <summary>
        /// The name of the data store we use.
        /// </summary>
        readonly string connectionString = DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db");

        /// <summary>
        /// The name of the current collection.
        /// </summary>
        readonly string collectionName = "featureEnablement";

        /// <summary>
        /// Default constructor that queries data store for enabled features.
        /// </summary>
        public FeatureEnablementManager() {
            tracer.DebugMsg("Enter FeatureEnablementManager.");

            // The database is read once here; later changes on disk are not seen by this instance.
            using (LiteDatabase db = new LiteDatabase(connectionString)) {
                try {
                    IEnumerable<FeatureSetting> settings = db.GetCollection<FeatureSetting>(collectionName).FindAll();
                    // Each entry is copied into a new FeatureSetting, so the list holds no objects
                    // tied to the database.
                    featureSettings = settings.Select(x => new FeatureSetting(x.FeatureName, x.Enabled)).ToList();
                } catch(LiteException e) {
                    tracer.ErrorMsg("Exception thrown while initializing data store", e);
                    featureSettings = new List<FeatureSetting>();
                }
            }

            PrintFeatureSettings();
        }

        /// <summary>
        /// Returns "True" and "False" strings, but is always case insensitive.
        /// </summary>
        /// <param name="featureName">Name of the feature we are querying.</param>
        /// <returns>Whether or not the feature is enabled.</returns>
        public bool IsEnabled(string featureName) {
            // A null or empty name, or a name with no stored setting, counts as disabled.
            if(!string.IsNullOrEmpty(featureName)) {
                foreach(var item in featureSettings) {
                    // Names match case-insensitively and the first match wins when duplicates are
                    // stored.
                    if(item.FeatureName.Equals(featureName, StringComparison.OrdinalIgnoreCase)) {
                        // Convert.ToBoolean accepts "True" or "False" in any case but throws on
                        // other strings.
                        return Convert.ToBoolean(item.Enabled);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists out all the features from disk.
        /// </summary>
        public System.Collections.Generic.IEnumerable<FeatureSetting> Features {
            get {
                // Returns the live list, not a copy.
                return featureSettings;
            }
        }

        /// <summary>
        /// Debug message to list out the features read or what default settings have been assigned.
        /// </summary>
        private void PrintFeatureSettings() {
            tracer.DebugMsg("Number of feature enablements retrieved: " + featureSettings.Count);
            foreach(var item in featureSettings) {
                tracer.DebugMsg(string.Format("Current setting: ({0}, {1}) in FeatureEnablementManager.", item.FeatureName, item.Enabled.ToString()));
            }
        }
    }
}
