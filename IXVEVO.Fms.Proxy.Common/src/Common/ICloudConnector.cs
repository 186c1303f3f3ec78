/*
 * Defines the WCF service contract of the cloud connector. Clients read its status, its
 * configuration and the diagnosis results of each connection check, change the configuration and
 * web proxy settings, and register for status callbacks through Subscribe and Unsubscribe. Each
 * property accessor carries its own OperationContract, so a getter and a setter are separate
 * service operations.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    using IXVEVO.Fms.Common.Api.Proxy;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The CallbackContract ties this service to ICloudConnectorCallback, so a binding used for it
    /// must support duplex callbacks.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICloudConnectorCallback))]
    public interface ICloudConnector
    {
        ConnectorStatus Status
        {
            [OperationContract]
            get;
        }

        CloudProxyIdentification Configuration
        {
            [OperationContract]
            get;
            // Setting the configuration may fail with an InvalidProxyFault, whose Status tells the
            // client which kind of failure occurred.
            [OperationContract]
            [FaultContract(typeof(InvalidProxyFault))]
            set;
        }

        WebProxyInformation WebProxyInformation
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        IList<ConnectionDiagnosisResult> ConfigFileDiagnosisResults
        {
            [OperationContract]
            get;
        }

        IList<ConnectionDiagnosisResult> ProxyDiagnosisResults
        {
            [OperationContract]
            get;
        }

        IList<ConnectionDiagnosisResult> FmsConnectionDiagnosisResults
        {
            [OperationContract]
            get;
        }

        IList<ConnectionDiagnosisResult> RegistrationDiagnosisResults
        {
            [OperationContract]
            get;
        }

        IList<ConnectionDiagnosisResult> XmppDiagnosisResults
        {
            [OperationContract]
            get;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Verisign")]
        IList<ConnectionDiagnosisResult> VerisignDiagnosisResults
        {
            [OperationContract]
            get;
        }

        [OperationContract]
        void PutProxyDiagnosticResults(IList<ConnectionDiagnosisResult> results);

        /// <summary>
        /// Subscribe and Unsubscribe pair up around the callback channel, and only Subscribe
        /// reports a result.
        /// </summary>
        [OperationContract]
        Boolean Subscribe();

        [OperationContract]
        void Unsubscribe();
    }
}
