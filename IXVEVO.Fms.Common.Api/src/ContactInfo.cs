namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Wraps a contact list; CloudProxyInformation holds a Contact array directly instead.
    /// </summary>
    public class ContactInfo
    {
        public Contact[] Contact { get; set; }
    }
}
