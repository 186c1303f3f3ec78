/*
 * Declares a disposable SNMP client for one protocol version: a get over several OIDs that returns
 * NtwSnmpVariable values, a single get-next, and the SnmpVersion it speaks.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;

namespace IXVEVO.Fms.CommunicationLibrary {
    public interface INtwSnmpProtocolManager : IDisposable {

        IEnumerable<NtwSnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout);
    

        NtwSnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout);

        SnmpVersion VersionType { get; }
    }
}
