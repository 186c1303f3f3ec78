namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    /// <summary>
    /// The credential sets that belong to no device, by the document id the credentials store
    /// keeps them under: the local set entered on this connector (-1) and the cloud's set for
    /// all devices (-2).
    /// </summary>
    public enum CredentialCategory
    {
        Local = -1,
        JetAdvantageManager = -2
    }
}
