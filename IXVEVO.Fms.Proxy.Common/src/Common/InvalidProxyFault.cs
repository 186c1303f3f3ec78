namespace IXVEVO.Fms.Proxy.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The fault a configuration change returns over WCF when the web proxy or the server can't be used.
    /// </summary>
    [DataContract]
    public class InvalidProxyFault
    {
        [DataMember]
        public InvalidProxyFaultStatus Status { get; set; }
    }
}
