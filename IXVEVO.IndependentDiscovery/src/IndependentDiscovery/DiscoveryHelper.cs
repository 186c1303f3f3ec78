using System.Collections.Generic;

namespace IXVEVO.IndependentDiscovery
{
    internal static class DiscoveryHelper
    {
        /// <summary>
        /// Maps each OID's type onto the core's type of the same name; null stays null.
        /// </summary>
        public static IDictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> ConvertOidCollection(IDictionary<string, OidType> oidCollection)
        {
            if (oidCollection == null)
            {
                return null;
            }

            // Keys are copied as they are. The new dictionary uses the default comparer, whatever
            // comparer the source used.
            var converted = new Dictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType>();
            foreach (KeyValuePair<string, OidType> oid in oidCollection)
            {
                switch (oid.Value)
                {
                    case OidType.Status: converted.Add(oid.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.Status); break;
                    case OidType.Supporting: converted.Add(oid.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.Supporting); break;
                    case OidType.Custom: converted.Add(oid.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.Custom); break;
                    // Identification and any value outside the named ones both map to
                    // Identification, so no entry is dropped.
                    default: converted.Add(oid.Key, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType.Identification); break;
                }
            }
            return converted;
        }
    }
}
