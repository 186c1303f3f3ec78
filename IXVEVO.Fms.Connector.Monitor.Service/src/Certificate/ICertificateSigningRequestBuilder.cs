namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    internal interface ICertificateSigningRequestBuilder
    {
        /// <summary>
        /// Takes no input; the builder supplies everything the request needs.
        /// </summary>
        CertificateSigningRequest Build();
    }
}
