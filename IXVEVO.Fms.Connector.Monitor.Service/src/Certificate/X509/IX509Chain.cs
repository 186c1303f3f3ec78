namespace IXVEVO.Fms.Connector.Monitor.Certificate.X509
{
    public interface IX509Chain
    {
        /// <summary>
        /// Validity of the whole chain is one bool.
        /// </summary>
        bool IsValid();
    }
}
