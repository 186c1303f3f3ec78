namespace IXVEVO.Fms.Connector.Ext.Credentials
{
    /// <summary>
    /// Where a stored credential set came from. The credentials store keeps the name as text; the
    /// device manager tries the sources in this order. No source is 0: the device manager keeps
    /// last-good credentials for a success under 0 apart from Device.
    /// </summary>
    public enum DSCredentialsType
    {
        Device = 1,
        LastGood,
        IsvCallback,
        Local,
        Global,
        Cloud,
        GlobalCloud
    }
}
