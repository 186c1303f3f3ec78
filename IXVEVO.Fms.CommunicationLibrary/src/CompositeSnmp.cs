namespace IXVEVO.Fms.CommunicationLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;

    /// <summary>
    /// The root generation's multi-variable SNMP get, which the Proxy's CompositeSnmpHandler calls: version 3 when a
    /// V3 credential is given, else version 2c with the community ("public" when none); a timeout or noSuchName is
    /// tried again with version 1, and timeouts are retried with the timeout doubled each pass. Table reads are the
    /// Connector generation's (Snmp.Composite.CompositeSnmp), which returns the same SnmpTableGetResponse.
    /// </summary>
    public class CompositeSnmp : ICompositeSnmp
    {
        private const string DefaultSnmpCommunity = "public";
        private readonly ISnmpConfiguration configuration;
        private readonly INtwManagerFactory factory;

        public CompositeSnmp()
            : this(new SnmpConfiguration(new SettingsWrapper(Settings.Default)), new NtwManagerFactory())
        {
        }

        internal CompositeSnmp(ISnmpConfiguration configuration, INtwManagerFactory factory)
        {
            Guard.ArgumentNotNull(configuration, "configuration");
            Guard.ArgumentNotNull(factory, "factory");
            this.configuration = configuration;
            this.factory = factory;
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests)
        {
            return this.GetVariableBindingValues(device, credentials, snmpGetRequests, this.configuration.DefaultTimeoutMilliseconds, this.configuration.DefaultNumberRetries);
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout)
        {
            return this.GetVariableBindingValues(device, credentials, snmpGetRequests, timeout, this.configuration.DefaultNumberRetries);
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout, int retryCount)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout", "The timeout value must be greater than 0");
            }

            var oids = snmpGetRequests.Select(s => s.ObjectIdentifier).ToList();
            var community = credentials == null ? DefaultSnmpCommunity : credentials.Community;
            var endPoint = device.GetLocalEndpoint();
            var timeoutToUse = timeout;
            using (var manager = this.GetManager(credentials, endPoint))
            {
                for (var index = 0; ; index++)
                {
                    try
                    {
                        return manager.SnmpGet(device, oids, timeoutToUse).Select(ConvertTo).ToList();
                    }
                    catch (Exception e) when ((e is DeviceTimeoutException || e is SnmpNoSuchNameException) && manager.VersionType == SnmpVersion.Version2C)
                    {
                        try
                        {
                            using (var version1 = this.factory.GetVersion1Manager(community, endPoint))
                            {
                                return version1.SnmpGet(device, oids, timeoutToUse).Select(ConvertTo).ToList();
                            }
                        }
                        catch (DeviceTimeoutException) when (index < retryCount)
                        {
                        }
                    }
                    catch (DeviceTimeoutException) when (index < retryCount)
                    {
                    }

                    timeoutToUse *= 2;
                }
            }
        }

        public IEnumerable<SnmpTableGetResponse> GetTableValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpTableGetRequest> requests, int timeout, int maximumRetries)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(requests, "requests");
            var responses = new List<SnmpTableGetResponse>();
            foreach (var request in requests)
            {
                for (var pass = 0; ; pass++)
                {
                    var table = new TableObjectIdentifier(request.TableObjectId);
                    var response = new SnmpTableGetResponse { TableObjectId = table };
                    try
                    {
                        using (var manager = this.GetManager(credentials, device.GetLocalEndpoint()))
                        {
                            var variable = manager.SnmpGetNext(device, request.TableObjectId, timeout);
                            while (variable != null && variable.ObjectIdentifier != null && table.IsInTable(variable.ObjectIdentifier) && variable.SnmpOidType != SnmpOidType.EndOfMibViewException)
                            {
                                response.Add(ConvertTo(variable));
                                variable = manager.SnmpGetNext(device, variable.ObjectIdentifier, timeout);
                            }
                        }

                        responses.Add(response);
                        break;
                    }
                    catch (DeviceTimeoutException) when (pass < maximumRetries)
                    {
                    }
                }
            }

            return responses;
        }

        private INtwSnmpProtocolManager GetManager(SnmpCredentials credentials, System.Net.IPEndPoint endPoint)
        {
            return credentials != null && credentials.V3Credential != null
                ? this.factory.GetVersion3Manager(credentials.V3Credential, endPoint)
                : this.factory.GetVersion2CManager(credentials == null ? DefaultSnmpCommunity : credentials.Community, endPoint);
        }

        private static SnmpGetResponse ConvertTo(NtwSnmpVariable variable)
        {
            return new SnmpGetResponse { ObjectIdentifierType = variable.SnmpOidType, SnmpVariable = variable };
        }
    }
}
