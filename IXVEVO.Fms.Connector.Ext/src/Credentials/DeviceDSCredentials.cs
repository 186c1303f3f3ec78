/*
 * Adds storage keys to DeviceCredentials: the owning document id, the credential type as text and
 * a record Id. The three-argument constructor copies through the base constructor and leaves Id at
 * zero.
 */
using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    public class DeviceDSCredentials : DeviceCredentials
    {
        public int DeviceDocumentId { get; set; }

        public string DSCredentialsType { get; set; }

        public int Id { get; set; }

        public DeviceDSCredentials()
        {
        }

        public DeviceDSCredentials(
            int deviceDocumentId,
            DeviceCredentials credentials,
            string credentialsType) : base(credentials)
        {
            DeviceDocumentId = deviceDocumentId;
            DSCredentialsType = credentialsType;
        }
    }
}
