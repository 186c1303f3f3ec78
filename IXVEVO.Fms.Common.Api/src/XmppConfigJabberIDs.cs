namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// Holds only the XMPP user name.
    /// </summary>
    public class XmppConfigJabberIDs
    {
        public string XmppUserName { get; set; }
    }
}
