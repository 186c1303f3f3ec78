namespace IXVEVO.Fms.Connector.Ext.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using IXVEVO.Fms.Common.Code.EventRouter;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.Connector.Base;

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
