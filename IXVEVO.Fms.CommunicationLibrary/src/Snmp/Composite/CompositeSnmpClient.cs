/*
 * Reads SNMP values from one device, either as a batch get of object ids or as a walk of each
 * requested table by repeated get-next. A protocol manager is chosen per call: version 3 when
 * version 3 credentials are given, otherwise version 2c with the given community or "public". When
 * a 2c request times out it is sent once more through a new version 1 manager, and each further
 * pass doubles the timeout. On the last allowed pass, a device that still answers a ping turns the
 * timeout into SnmpCredentialException. A too-big error on a get re-sends the list in batches of
 * half its size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IXVEVO.Fms.CommunicationLibrary.Icmp;
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.Composite
{
    public class CompositeSnmpClient : ICompositeSnmp
    {
        /// <summary>
        /// Shared by all instances; logs each pass's timeout at debug level and partition splits at
        /// info level.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof (CompositeSnmpClient));

        /// <summary>
        /// Supplies the default timeout, retry count and ping timeout, read on every use rather
        /// than stored.
        /// </summary>
        private readonly ISnmpConfiguration configuration;
        private readonly INtwManagerFactory factory;
        /// <summary>
        /// Community for version 1 and 2c managers whenever credentials is null.
        /// </summary>
        private const string DefaultSnmpCommunity = "public";
        /// <summary>
        /// Used only when the last allowed pass times out, to tell an unreachable device from one
        /// that answers pings but not SNMP.
        /// </summary>
        private readonly IIcmp icmpClient;

        /// <summary>
        /// Builds the default manager factory and ping client; only configuration comes from the
        /// caller.
        /// </summary>
        public CompositeSnmpClient(ISnmpConfiguration configuration)
        {
            Guard.ArgumentNotNull(configuration, "configuration");
            factory = new NtwManagerFactory();
            this.configuration = configuration;
            icmpClient = new IcmpClient();
        }

        /// <summary>
        /// Takes the factory and ping client from the caller; icmp is not checked for null, and it
        /// is used only when a last pass times out.
        /// </summary>
        internal CompositeSnmpClient(ISnmpConfiguration configuration, INtwManagerFactory factory, IIcmp icmp)
        {
            Guard.ArgumentNotNull(configuration, "configuration");
            Guard.ArgumentNotNull(factory, "factory");
            this.configuration = configuration;
            this.factory = factory;
            icmpClient = icmp;
        }

        /// <summary>
        /// Uses the configured timeout and retry count, which skip ValidateTimeout and
        /// ValidateRetries; a null credentials selects version 2c with the default community.
        /// </summary>
        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests)
        {
            Guard.ArgumentNotNull(device, "device");
            // A null or empty request list is rejected before any manager is created.
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");
            return SnmpGet(device, credentials, snmpGetRequests, DefaultTimeoutMilliseconds, DefaultRetryCount);
        }

        /// <summary>
        /// Checks the caller's timeout but takes the retry count from configuration unchecked.
        /// </summary>
        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");
            ValidateTimeout(timeout);
            return SnmpGet(device, credentials, snmpGetRequests, timeout, DefaultRetryCount);
        }

        public IEnumerable<SnmpGetResponse> GetVariableBindingValues(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout, int retryCount)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(snmpGetRequests, "snmpGetRequests");
            ValidateTimeout(timeout);
            ValidateRetries(retryCount);
            return SnmpGet(device, credentials, snmpGetRequests, timeout, retryCount);
        }

        /// <summary>
        /// Walks the tables one after another, each with its own manager, retry count and starting
        /// timeout; an exception from any walk leaves the method, so rows of earlier tables are not
        /// returned.
        /// </summary>
        public IEnumerable<SnmpTableGetResponse> GetTableValues(DeviceAddress device,SnmpCredentials credentials, IEnumerable<SnmpTableGetRequest> requests, int timeout, int maximumRetries)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(requests, "requests");
            ValidateTimeout(timeout);
            ValidateRetries(maximumRetries);

            // Filled eagerly, so every walk has finished before the list is returned.
            var responses = new List<SnmpTableGetResponse>();
            foreach (var tableGetRequest in requests)
            {
                var response = WalkTable(device, credentials, tableGetRequest, timeout, maximumRetries);
                responses.Add(response);
            }

            return responses;
        }

        /// <summary>
        /// Collects every row of one table with repeated GetNext calls starting at the table object
        /// id; a retry goes on from the last row read, keeping the rows already read.
        /// </summary>
        private SnmpTableGetResponse WalkTable(DeviceAddress device, SnmpCredentials credentials, SnmpTableGetRequest tableGetRequest, int timeout, int maximumRetries)
        {
            // Resolved once and reused for the main manager and every version 1 fallback manager.
            var endPoint = device.GetLocalEndpoint();
            using (var manager = GetManager(credentials, endPoint))
            {
                // Tags the response and tests whether each get-next result still lies under the
                // table.
                var tableObjectId = new TableObjectIdentifier(tableGetRequest.TableObjectId);
                var response = new SnmpTableGetResponse { TableObjectId = tableObjectId };

                // Counts failed passes over the whole walk and is never reset after a row
                // succeeds, so timeouts on different rows share one retry budget.
                int retryCount = 0;
                bool done = false;
                string objectId = tableGetRequest.TableObjectId;
                // The retry bound always holds, because the catch blocks throw once retryCount
                // reaches maximumRetries; the loop therefore ends only when done is set.
                while (!done && retryCount <= maximumRetries)
                {
                    // Each retry pass goes on from the last row read, so no row is added twice.
                    do
                    {
                        try
                        {
                            // Reads one row per call and advances objectId; the do loop keeps
                            // calling until a result ends the walk.
                            GetTableWalkResult(device, timeout, manager, tableObjectId, response, ref done, ref objectId);
                        }
                        catch (DeviceTimeoutException ex)
                        {
                            // Only a 2c manager gets a version 1 fallback; other timeouts go
                            // straight to the retry checks.
                            if (manager.VersionType == SnmpVersion.Version2C)
                            {
                                try
                                {
                                    // A fresh version 1 manager reads just this one row from the
                                    // same objectId and is disposed; the next row is tried with
                                    // the main manager again.
                                    using (var managerVersion1 = factory.GetVersion1Manager(credentials == null ? DefaultSnmpCommunity : credentials.Community, endPoint))
                                    {
                                        GetTableWalkResult(device, timeout, managerVersion1, tableObjectId, response, ref done, ref objectId);
                                    }
                                }
                                catch (DeviceTimeoutException dte)
                                {
                                    // With maximumRetries 2, the third timed-out pass pings the
                                    // device, and a ping reply gives SnmpCredentialException
                                    // instead of the timeout.
                                    if(retryCount == maximumRetries && DeviceIsPingable(device))
                                    {
                                        throw new SnmpCredentialException();
                                    }

                                    // On the last pass, when the device gave no ping reply, the
                                    // version 1 timeout is rethrown.
                                    if (retryCount >= maximumRetries) throw;
                                    retryCount++;
                                    // Leaves the inner loop so the outer loop starts a new pass
                                    // from the last row read.
                                    break;
                                }
                            }
                            else
                            {
                                // Same last-pass rule for a manager other than 2c, whose timeout
                                // gets no fallback.
                                if(retryCount == maximumRetries && DeviceIsPingable(device))
                                {
                                    throw new SnmpCredentialException();
                                }

                                // Rethrows the timeout from the walk's own manager.
                                if (retryCount >= maximumRetries) throw;
                                retryCount++;

                                // As in the 2c branch, the next pass resumes from objectId with a
                                // doubled timeout.
                                break;
                            }
                        }
                    } while (!done);
                    // Doubles the timeout for the next pass: 1000 ms becomes 2000, then 4000.
                    timeout *= 2;
                    // The doubling also runs after the final row, where it has no effect because
                    // the loop then ends.
                    Tracer.DebugMsg("timeout=" + timeout);
                }

                
                // Holds every row read, including rows gathered before any retry.
                return response;
            }
        }

        /// <summary>
        /// Reads the next variable after objectId; the walk ends once a result falls outside the
        /// table or the device reports the end of its MIB view, which a version 1 device does with
        /// noSuchName (a NoSuchInstance result for objectId).
        /// </summary>
        private static void GetTableWalkResult(DeviceAddress device, int timeout, ISnmpProtocolManager manager, TableObjectIdentifier tableObjectId, SnmpTableGetResponse tableResponse, ref bool done, ref string objectId)
        {
            // Only DeviceTimeoutException is handled by WalkTable, so any other exception from
            // this call ends the walk with that exception.
            var result = manager.SnmpGetNext(device, objectId, timeout);
            if (tableObjectId.IsInTable(result.ObjectIdentifier))
            {
                if(result.SnmpOidType != SnmpOidType.EndOfMibViewException && result.SnmpOidType != SnmpOidType.NoSuchInstanceException)
                {
                    var response = ConvertTo(result);
                    tableResponse.Add(response);
                    // Moving objectId to the returned id makes the next call, and any retry, start
                    // after this row: from table id T the device returns T.1.1, which becomes the
                    // start of the following get-next.
                    objectId = response.SnmpVariable.ObjectIdentifier;
                    return;
                }

                // done is passed by ref, so the caller's do loop stops and the walk ends with the
                // rows read so far.
                done = true;
            }
            else
            {
                done = true;
            }
        }

        /// <summary>
        /// Tries the whole list up to maximumRetries + 1 times, doubling the timeout after each
        /// pass that neither returns nor throws.
        /// </summary>
        private IEnumerable<SnmpGetResponse> SnmpGet(DeviceAddress device, SnmpCredentials credentials, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout, int maximumRetries)
        {
            Tracer.DebugMsg("timeout=" + timeout);
            Tracer.DebugMsg("maximumRetries=" + maximumRetries);

            var endPoint = device.GetLocalEndpoint();
            // Doubled per pass while timeout keeps the caller's value, which the no-such-name and
            // too-big paths use.
            int timeoutToUse = timeout;
            using (var manager = GetManager(credentials, endPoint))
            {
                // With maximumRetries 3 and timeout 500, the passes use 500, 1000, 2000 and 4000
                // ms.
                for (int index = 0; index <= maximumRetries; index++)
                {
                    try
                    {
                        // The Select is deferred, so ConvertTo runs only when the caller
                        // enumerates the result.
                        return manager
                            .SnmpGet(device, snmpGetRequests.Select(s => s.ObjectIdentifier), timeoutToUse)
                            .Select(ConvertTo);
                    }
                    catch (DeviceTimeoutException)
                    {
                        // After a 2c timeout the same list goes once through version 1 in the same
                        // pass with the same timeout.
                        if (manager.VersionType == SnmpVersion.Version2C)
                        {
                            try
                            {
                                var response = SnmpGetWithSnmpV1(device, credentials == null ? DefaultSnmpCommunity : credentials.Community, snmpGetRequests, timeoutToUse);
                                // A null version 1 result falls through to the retry checks below,
                                // like a timeout.
                                if (response != null)
                                {
                                    return response.Select(ConvertTo);
                                }
                            }catch(DeviceTimeoutException)
                            {
                                // On the last pass a pingable device gives
                                // SnmpCredentialException, otherwise the version 1 timeout is
                                // rethrown; earlier passes go on to the next pass.
                                if (index == maximumRetries && DeviceIsPingable(device))
                                {
                                    throw new SnmpCredentialException();
                                }
                                if (index >= maximumRetries) throw;
                            }
                        }

                        // Reached for a timeout from a manager other than 2c, or after a null
                        // version 1 result; same last-pass rule.
                        if (index == maximumRetries && DeviceIsPingable(device))
                        {
                            throw new SnmpCredentialException();
                        }

                        if (index >= maximumRetries) throw;
                    }
                    catch (SnmpNoSuchNameException)
                    {
                        // A noSuchName error is answered by asking through version 1 with the
                        // caller's original timeout, whatever this manager's version.
                        IEnumerable<ISnmpVariable> response =  SnmpGetWithSnmpV1(device, credentials == null ? DefaultSnmpCommunity : credentials.Community, snmpGetRequests, timeout);
                        // If this result is null the loop goes on to the next pass with the
                        // original manager.
                        if (response != null)
                        {
                            return response.Select(ConvertTo);
                        }
                    }
                    catch (SnmpTooBigErrorException)
                    {
                        // Too-big errors are not retried; the list is re-sent in smaller batches
                        // with the caller's original timeout.
                        return HandleSnmpTooBig(manager, device, snmpGetRequests, timeout);
                    }

                    timeoutToUse *= 2;
                    Tracer.DebugMsg("timeout=" + timeoutToUse);
                }
            }

            // Reached only when the final pass's version 1 fallback after noSuchName returns null,
            // since every timeout path on that pass throws.
            throw new InvalidOperationException();
        }

        private static IEnumerable<SnmpGetResponse> HandleSnmpTooBig(ISnmpProtocolManager manager, DeviceAddress device, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout)
        {
            // Half the request count, rounded down: 7 requests give batches of 3, 3 and 1; a
            // single request gives 0, and PartitionRequests then throws ArgumentException.
            int batchSize = snmpGetRequests.Count() / 2;
            Tracer.InfoMsg("Calling PartitionGet due to snmp too big error");
            // PartitionGet has already queried every batch; only ConvertTo is deferred.
            return PartitionGet(manager, device, snmpGetRequests, batchSize, timeout).Select(ConvertTo);
        }

        /// <summary>
        /// Sends each batch in order through the same manager and concatenates the results; a batch
        /// that is still too big is logged and rethrown without splitting further.
        /// </summary>
        private static IEnumerable<ISnmpVariable> PartitionGet(ISnmpProtocolManager manager, DeviceAddress device, IEnumerable<SnmpGetRequest> snmpGetRequests, int batchSize, int timeout)
        {
            var response = new List<ISnmpVariable>();
            foreach (var batch in PartitionRequests(snmpGetRequests, batchSize))
            {
                try
                {
                    var partialResponse = manager
                        .SnmpGet(device, batch.Select(s => s.ObjectIdentifier), timeout);
                    response.AddRange(partialResponse);
                }
                catch (SnmpTooBigErrorException e)
                {
                    Tracer.InfoMsg("PartitionGet throwing SnmpTooBigError", e);
                    throw;
                }
            }
            return response;
        }

        /// <summary>
        /// As an iterator, its null and size checks run on the first MoveNext, not at the call.
        /// </summary>
        private static IEnumerable<IEnumerable<SnmpGetRequest>> PartitionRequests(IEnumerable<SnmpGetRequest> requests, int batchSize)
        {
            Guard.ArgumentNotNull(requests, "requests");
            if (batchSize <= 0)
            {
                throw new ArgumentException("Batch size must be greater than 0.");
            }

            // Each full batch is yielded and then replaced by a new list, so batches already
            // handed out are never changed.
            var batch = new List<SnmpGetRequest>(batchSize);
            foreach (SnmpGetRequest request in requests)
            {
                batch.Add(request);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<SnmpGetRequest>(batchSize);
                }
            }

            // The remainder, shorter than batchSize, goes out as a last batch; an empty input
            // yields no batch.
            if (batch.Count > 0)
            {
                yield return batch;
            }
        }

        /// <summary>
        /// Version 3 wins whenever V3Credential is set; the community is then ignored.
        /// </summary>
        private ISnmpProtocolManager GetManager(SnmpCredentials credentials, IPEndPoint localEndPoint)
        {
            if (credentials != null && credentials.V3Credential != null)
            {
                return factory.GetVersion3Manager(credentials.V3Credential, localEndPoint);
            }

            return factory.GetVersion2CManager(credentials == null ? DefaultSnmpCommunity : credentials.Community, localEndPoint);
        }

        /// <summary>
        /// Pings the device's host address with the configured ping timeout, not the SNMP timeout.
        /// </summary>
        private bool DeviceIsPingable(DeviceAddress device)
        {
            return icmpClient.Ping(device.HostAddress, configuration.DefaultPingTimeoutMilliseconds);
        }

        /// <summary>
        /// Builds a version 1 manager per call for the given community and disposes it before
        /// returning.
        /// </summary>
        private IEnumerable<ISnmpVariable> SnmpGetWithSnmpV1(DeviceAddress device, string community, IEnumerable<SnmpGetRequest> snmpGetRequests, int timeout)
        {
            var endpoint = device.GetLocalEndpoint();
            using (var manager = factory.GetVersion1Manager(community, endpoint))
            {
                IEnumerable<string> objectIdentifiers = snmpGetRequests.Select(s => s.ObjectIdentifier);
                return manager.SnmpGet(device, objectIdentifiers, timeout);
            }
        }

        /// <summary>
        /// Accepts 0 to MaxAllowedRetries inclusive; 0 means a single attempt.
        /// </summary>
        private static void ValidateRetries(int retryCount)
        {
            if (retryCount < 0 || retryCount > MaxAllowedRetries)
            {
                throw new ArgumentOutOfRangeException("retryCount", "Number of retries must be greater than or equal to 0 and less than or equal to " + MaxAllowedRetries);
            }
        }

        /// <summary>
        /// Rejects zero and negative timeouts; there is no upper limit.
        /// </summary>
        private static void ValidateTimeout(int timeout)
        {
            if (timeout <= 0)
            {
                throw new ArgumentOutOfRangeException("timeout", "The timeout value must be greater than 0");
            }
        }

        private int DefaultTimeoutMilliseconds
        {
            get
            {
                return configuration.DefaultTimeoutMilliseconds;
            }
        }

        private int DefaultRetryCount
        {
            get
            {
                return configuration.DefaultNumberRetries;
            }
        }

        /// <summary>
        /// Copies the variable's type into ObjectIdentifierType and keeps the variable itself.
        /// </summary>
        private static SnmpGetResponse ConvertTo(ISnmpVariable ISnmpVariable)
        {
            return new SnmpGetResponse
            {
                ObjectIdentifierType = ISnmpVariable.SnmpOidType,
                SnmpVariable = ISnmpVariable
            };
        }

        /// <summary>
        /// Upper bound for ValidateRetries; 5 allows at most 6 attempts per get or walk.
        /// </summary>
        private static int MaxAllowedRetries = 5;
    }
}
