namespace IXVEVO.Fms.Connector.Ext.RemoteEws
{
    /// <summary>
    /// The HTTP method of a request that the cloud relays to a device's web server.
    /// </summary>
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
