/*
 * Read-only view of the discovery mock settings, so consumers can take values from ConfigFile's
 * XML or from another implementation.
 */
using System;

namespace IXVEVO.Fms.Proxy.Discovery.DiscoveryMock
{
    public interface IConfigFile
    {
        int NumberOfDevices { get; }
        TimeSpan TimeBetweenDevices { get; }
        TimeSpan StartupDelay { get; }
        int WorkerThreadCount { get; }
        int NotificationSlice { get; }
        PrinterIdentificationConfigurationDeviceList DeviceList { get; }
    }
}
