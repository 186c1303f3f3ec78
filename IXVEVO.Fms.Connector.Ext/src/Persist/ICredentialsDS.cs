namespace IXVEVO.Fms.Connector.Ext.Persist
{
    using System.Collections.Generic;
    using IXVEVO.Fms.Connector.Ext.Credentials;

    /// <summary>
    /// The public members of CredentialsDS, its one implementation.
    /// </summary>
    public interface ICredentialsDS
    {
        /// <summary>
        /// Deletes one credential type for one device.
        /// </summary>
        bool DeleteCredentials(int deviceDocumentId, DSCredentialsType credentialsType);
        /// <summary>
        /// Serves deletes as well as updates, chosen by isDeleteCredentials.
        /// </summary>
        bool UpdateCredentials(DeviceDSCredentials credentials, bool isDeleteCredentials);
        IReadOnlyCollection<DeviceDSCredentials> RetrieveCredentials();
        DeviceDSCredentials RetrieveCredentials(int deviceDocumentId, DSCredentialsType dsCredentialsType);
        IReadOnlyCollection<DeviceDSCredentials> RetrieveCredentials(int deviceDocumentId);
        IReadOnlyCollection<DeviceDSCredentials> RetrieveJamCredentials();
        DSEntropy RetrieveEntropy();
        void DropCollection();
        void Dispose();
    }
}
