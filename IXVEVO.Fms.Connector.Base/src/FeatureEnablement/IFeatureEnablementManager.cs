/*
 * Answers whether a named feature is enabled and lists the FeatureSetting entries the manager
 * holds.
 */
using System.Collections.Generic;
using IXVEVO.Fms.Common.Utility.FeatureEnablement;

namespace IXVEVO.Fms.Connector.Base.FeatureEnablement
{
    public interface IFeatureEnablementManager
    {
        bool IsEnabled(string featureName);

        IEnumerable<FeatureSetting> Features { get; }
    }
}
