namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The public members of DeviceListFile, its one implementation.
    /// </summary>
    public interface IDeviceListFile
    {
        event EventHandler IPAddressCollectionChanged;
        string FileName { get; }
        IReadOnlyCollection<string> IPAddressCollection { get; }
        void Dispose();
    }
}
