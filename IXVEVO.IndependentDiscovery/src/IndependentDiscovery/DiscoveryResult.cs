namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// How a discovery ended. Success and Cancelled are the names the consumers use for Complete
    /// and Stopped.
    /// </summary>
    public enum DiscoveryResult
    {
        Complete,
        Success = Complete,
        Failure,
        Stopped,
        Cancelled = Stopped
    }
}
