namespace IXVEVO.Fms.Connector.Base
{
    using IXVEVO.Fms.Common.Http;

    /// <summary>
    /// The Proxy line's part of the factory that 020 holds: a request built from the raw HTTP message relayed over XMPP.
    /// </summary>
    public partial class HttpWebRequestFactory
    {
        public IHttpWebRequestWrapper CreateRequest(byte[] message)
        {
            return new HttpWebRequestWrapper(message);
        }
    }
}
