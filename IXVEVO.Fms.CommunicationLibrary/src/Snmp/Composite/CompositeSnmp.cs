/*
 * Validates SNMP query arguments and forwards each call, unchanged, to an inner ICompositeSnmp
 * client. The public constructor builds that client as a CompositeSnmpClient configured from
 * Settings.Default through SettingsWrapper and SnmpConfiguration; the internal constructor takes a
 * ready-made client instead. Each query method runs its Guard checks on the device and the request
 * sequence first, so a rejected argument never reaches the client. Credentials, timeout and retry
 * counts are not checked here and pass through exactly as given.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp.Composite
{
    using System;
    using System.Collections.Generic;

    using IXVEVO.Fms.Common.Utility;

    public class CompositeSnmp : ICompositeSnmp
    {
        /// <summary>
        /// Assigned once in either constructor and never replaced, so every query on an instance
        /// goes to the same client.
        /// </summary>
        private readonly ICompositeSnmp snmpClient;

        public CompositeSnmp()
        {
            var settingWrapper = new SettingsWrapper(Settings.Default);
            this.snmpClient = new CompositeSnmpClient(new SnmpConfiguration(settingWrapper));
        }

        internal CompositeSnmp(ICompositeSnmp snmpClient)
        {
            // Rejecting null here means the forwarding methods can dereference the field without
            // their own null check.
            Guard.ArgumentNotNull(snmpClient, "snmpClient");

            this.snmpClient = snmpClient;
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(
            DeviceAddress device,
            SnmpCredentials credentials,
            IEnumerable<SnmpGetRequest> snmpGetRequests)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");

            // No timeout or retry count is given, so whatever defaults apply are left to the inner
            // client.
            return this.snmpClient.GetVariableBindingValues(device, credentials, snmpGetRequests);
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(
            DeviceAddress device,
            SnmpCredentials credentials,
            IEnumerable<SnmpGetRequest> snmpGetRequests,
            Int32 timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");

            return this.snmpClient.GetVariableBindingValues(device, credentials, snmpGetRequests, timeout);
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(
            DeviceAddress device,
            SnmpCredentials credentials,
            IEnumerable<SnmpGetRequest> snmpGetRequests,
            Int32 timeout,
            Int32 retryCount)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");

            return this.snmpClient.GetVariableBindingValues(device, credentials, snmpGetRequests, timeout, retryCount);
        }

        /// <summary>
        /// Table requests get the same device and list guards as the single-value overloads before
        /// being forwarded.
        /// </summary>
        public IEnumerable<SnmpTableGetResponse> GetTableValues(
            DeviceAddress device,
            SnmpCredentials credentials,
            IEnumerable<SnmpTableGetRequest> requests,
            Int32 timeout,
            Int32 maximumRetries)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(requests, "requests");

            return this.snmpClient.GetTableValues(device, credentials, requests, timeout, maximumRetries);
        }
    }
}
