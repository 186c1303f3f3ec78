using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal interface ICertificateStore
    {
        /// <summary>
        /// Only installing takes key parameters; finding covers personal and root stores.
        /// </summary>
        bool InstallCertificateInLocalMachinePersonalStore(IX509Certificate certificate, string keyParameters);

        bool DeleteCertificateFromLocalMachinePersonalStore(CertificateStore.CertificateSelector certificateSelector);

        IX509Certificate FindCertificateInLocalMachinePersonalStore(CertificateStore.CertificateSelector certificateSelector);

        IX509Certificate FindCertificateInLocalMachineRootStore(CertificateStore.CertificateSelector certificateSelector);
    }
}
