namespace IXVEVO.Fms.Connector.Ext.Web
{
    /// <summary>
    /// Request body naming the path and port of a local listener for credential callbacks.
    /// </summary>
    public class CredentialsCallback
    {
        public string Path { get; set; }

        public int Port { get; set; }
    }
}
