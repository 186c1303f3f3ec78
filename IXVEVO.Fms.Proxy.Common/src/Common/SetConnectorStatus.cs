/*
 * Delegate through which a new ConnectorStatus is passed to whoever supplied it.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System.Diagnostics.CodeAnalysis;

    using IXVEVO.Fms.Common.Api.Proxy;

    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public delegate void SetConnectorStatus(ConnectorStatus status);
}
