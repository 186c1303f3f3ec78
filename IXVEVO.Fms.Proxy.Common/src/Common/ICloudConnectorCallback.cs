/*
 * A one-way callback that tells a client the new ConnectorStatus and its timestamp; the service
 * does not wait for a reply.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.ServiceModel;

    using IXVEVO.Fms.Common.Api.Proxy;

    public interface ICloudConnectorCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnStatusChanged(ConnectorStatus newStatus, DateTime timestamp);
    }
}
