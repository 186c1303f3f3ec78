namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    /// <summary>
    /// Where a stored credential set came from. The credentials store keeps the name as text; the
    /// device manager tries the sources in this order.
    /// </summary>
    public enum DSCredentialsType
    {
        Device,
        LastGood,
        IsvCallback,
        Local,
        Global,
        Cloud,
        GlobalCloud
    }
}
