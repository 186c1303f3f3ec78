namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    public interface IX509ChainFactory
    {
        /// <summary>
        /// One chain object per certificate passed in.
        /// </summary>
        IX509Chain Create(IX509Certificate certificate);
    }
}
