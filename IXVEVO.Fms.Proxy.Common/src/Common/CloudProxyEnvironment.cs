using System;

namespace IXVEVO.Fms.Proxy.Common
{
    /// <summary>
    /// Holds static runtime checks; the private constructor stops instances from being created.
    /// </summary>
    public sealed class CloudProxyEnvironment
    {
        private CloudProxyEnvironment()
        {
            // Static class, make sure nothing tries to create an instance
        }

        /// <summary>
        /// Detects Mono by looking for the Mono.Runtime type, which exists only under that runtime.
        /// </summary>
        public static bool RunningMono
        {
            get
            {
                if (Type.GetType ("Mono.Runtime") != null)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
