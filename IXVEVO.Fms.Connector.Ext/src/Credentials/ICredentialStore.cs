namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// The public members of CredentialStore, its one implementation.
    /// </summary>
    public interface ICredentialStore
    {
        /// <summary>
        /// Keyed by long, while every other member takes an int device document id.
        /// </summary>
        Dictionary<long, DeviceCredentials> GetJamCredentials();
        bool DeleteCredentials( int deviceDocumentId, DSCredentialsType credentialType, DeviceCredentialsRequest request);
        /// <summary>
        /// Returns every credential held for one device; the overload below picks one type.
        /// </summary>
        IReadOnlyCollection<DeviceCredentials> GetCredentials(int deviceDocumentId);
        DeviceCredentials GetCredentials( int deviceDocumentId, DSCredentialsType credentialType);
        bool StoreCredentials( int deviceDocumentId, DeviceCredentials deviceCredentials, DSCredentialsType credentialType);
    }
}
