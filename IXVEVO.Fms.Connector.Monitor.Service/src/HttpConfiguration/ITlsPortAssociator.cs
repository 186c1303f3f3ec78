using System;

namespace IXVEVO.Fms.Connector.Monitor.HttpConfiguration
{
    public interface ITlsPortAssociator
    {
        Guid ApplicationId { get; }

        /// <summary>
        /// Binds a certificate thumbprint to a port; every call takes a correlation id.
        /// </summary>
        bool Associate(Guid correlationId, int port, string thumbprint);

        bool IsAssociated(Guid correlationId, int port);

        bool IsAssociatedWithThumbprint(Guid correlationId, int port, string thumbprint);

        bool RemoveAssociation(Guid correlationId, int port);
    }
}
