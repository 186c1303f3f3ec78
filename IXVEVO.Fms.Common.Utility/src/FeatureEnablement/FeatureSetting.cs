namespace IXVEVO.Fms.Common.Utility.FeatureEnablement
{
    using LiteDB;

    /// <summary>
    /// The feature setting.
    /// </summary>
    public class FeatureSetting
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureSetting"/> class.
        /// </summary>
        public FeatureSetting()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureSetting"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="enabled">
        /// The enabled.
        /// </param>
        public FeatureSetting(string name, bool enabled)
        {
            // The name and flag are stored as given, so a null or repeated feature name is not
            // rejected here. Id is not set by either constructor.
            this.FeatureName = name;
            this.Enabled = enabled;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public ObjectId Id { get; set; }

        /// <summary>
        /// Gets or sets the feature name.
        /// </summary>
        public string FeatureName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
