/*
 * Runs SNMP get and get-next requests against a device with a timeout and reports its protocol
 * version; callers wrap it in using.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public interface ISnmpProtocolManager : IDisposable
    {
        IEnumerable<ISnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout);
        ISnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout);
        SnmpVersion VersionType { get; }
    }
}
