/*
 * Declares how to read many SNMP values from one device using given credentials. Plain gets turn
 * SnmpGetRequest items into SnmpGetResponse items, and overloads add a timeout and then a retry
 * count. Table reads turn SnmpTableGetRequest items into SnmpTableGetResponse items.
 */
using System.Collections.Generic;
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;
using IXVEVO.Fms.CommunicationLibrary.Utility;

namespace IXVEVO.Fms.CommunicationLibrary {
    public interface ICompositeSnmp {
        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests);
        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout);
        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout, int retryCount);
        IEnumerable<SnmpTableGetResponse> GetTableValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpTableGetRequest> requests, int timeout, int maximumRetries);
    }
}
