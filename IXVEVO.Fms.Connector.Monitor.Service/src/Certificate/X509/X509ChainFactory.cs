namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    internal class X509ChainFactory : IX509ChainFactory
    {
        public IX509Chain Create(IX509Certificate certificate)
        {
            // A new wrapper per call; nothing is cached between certificates.
            return new X509ChainWrapper(certificate);
        }
    }
}
