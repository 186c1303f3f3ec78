namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// Kind of an extra OID the caller asks the devices for.
    /// </summary>
    public enum OidType
    {
        Identification,
        Status,
        Supporting,
        Custom
    }
}
