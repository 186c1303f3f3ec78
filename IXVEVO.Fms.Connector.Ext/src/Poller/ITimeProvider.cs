namespace IXVEVO.Fms.Connector.Ext.Poller
{
    using System;

    /// <summary>
    /// The public members of TimeProvider, its one implementation.
    /// </summary>
    public interface ITimeProvider
    {
        DateTime Now { get; }
    }
}
