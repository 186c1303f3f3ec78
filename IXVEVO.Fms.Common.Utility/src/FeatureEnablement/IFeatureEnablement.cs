using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Utility.FeatureEnablement
{
    /// <summary>
    /// Implementations decide per feature name whether it is on; the master switch and settings
    /// list are exposed separately, so callers can read each on its own. IsEnabled can throw when a
    /// feature's Enabled value is not Boolean.
    /// </summary>
    public interface IFeatureEnablement
    {
        /// <summary>
        /// Returns a value indicating if feature is enabled
        /// </summary>
        /// <param name="featureName">Name of the feature</param>
        /// <returns>
        /// True if the feature is enabled.
        /// </returns>
        /// <exception>
        /// Feature config 'Enabled' value is not of type Boolean.
        /// </exception>
        bool IsEnabled(string featureName);

        /// <summary>
        ///  Gets the feature config properties array for the feature enablement
        /// </summary>
        /// <returns>IEnumerable of FeatureSetting</returns>
        IEnumerable<FeatureSetting> FeatureEnablementSettings { get; set; }

        /// <summary>
        ///  Checks config to retrieve the master enable for the feature enable feature.
        /// </summary>
        /// <returns>Boolean indicating if the feature is master enable or not.</returns>
        bool RetrieveMasterEnableForFeatureEnablement();
    }
}
