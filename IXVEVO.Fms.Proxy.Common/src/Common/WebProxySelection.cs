/*
 * Names how the web proxy is chosen: the default, a user-defined proxy, or an auto-config script,
 * with explicit values 0, 1 and 2.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;

    using IXVEVO.Fms.Common.Utility;

    public enum WebProxySelection
    {
        UseDefault = 0,
        UseUserDefined = 1, 
        UseAutoConfigScript = 2
    }
}
