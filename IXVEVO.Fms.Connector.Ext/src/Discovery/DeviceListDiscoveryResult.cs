namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    /// <summary>
    /// Whether a discovery found an address of the device list file; stored by name.
    /// </summary>
    public enum DeviceListDiscoveryResult
    {
        Found,
        NotFound
    }
}
