/*
 * Declares batch-get overloads that add a timeout and then a retry count to the configured
 * defaults, and a table read that always takes both.
 */
using System.Collections.Generic;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.Composite
{
    public interface ICompositeSnmp
    {
        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests);

        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout);

        IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout, int retryCount);

        /// <summary>
        /// CompositeSnmpClient returns one response per table request, in request order.
        /// </summary>
        IEnumerable<SnmpTableGetResponse> GetTableValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpTableGetRequest> requests, int timeout, int maximumRetries);
    }
}
