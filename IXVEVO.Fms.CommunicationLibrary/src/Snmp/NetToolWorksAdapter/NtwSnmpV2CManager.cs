/*
 * Serves SNMP v2c GET and GET-NEXT requests through a NetToolWorks manager and turns the replies
 * and the library's failures into this adapter's types. SnmpGet sends all OIDs in one request and
 * pairs each requested OID with the reply variable at the same position. Where the reply is
 * missing or names another OID, it substitutes a no-such-instance placeholder.
 * HandleSnmpManagementException maps library management errors to timeout, tooBig, noSuchName or
 * general SNMP exceptions. Socket errors become HostNotFoundException where the inherited check
 * says so. The wrapped manager is owned here and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwSnmpV2CManager : NtwSnmpProtocolManager
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwSnmpV2CManager));

        private readonly INtwSnmpTypeConverter snmpTypeConverter;

        /// <summary>
        /// Not readonly, because Dispose sets it to null after disposing it, which makes a repeated
        /// Dispose do nothing.
        /// </summary>
        private IManager v2Manager;

        internal NtwSnmpV2CManager(IManager v2Manager)
        {
            this.v2Manager = v2Manager;
            snmpTypeConverter = new NtwSnmpTypeConverter();
        }

        public override SnmpVersion VersionType
        {
            get
            {
                return SnmpVersion.Version2C;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override IEnumerable<ISnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(objectIdentifiers, "objectIdentifiers");
            var snmpVariables = new List<ISnmpVariable>();
            try
            {
                // Materialised once, so the same array is sent and then indexed by position in
                // ProcessReturnedValues.
                var oidArray = objectIdentifiers.ToArray();
                var response = v2Manager.Get(device.HostAddress, oidArray, timeout);
                return ProcessReturnedValues(response, oidArray);
            }
            catch (SnmpManagementException e)
            {
                // HandleSnmpManagementException throws on every path, so this catch always ends in
                // an exception.
                HandleSnmpManagementException(e, objectIdentifiers);
            }
            catch (SocketException socketEx)
            {
                // A socket error that the inherited check classifies as host-not-found becomes
                // HostNotFoundException; any other is logged and rethrown with its original stack.
                if (ExceptionResolvesToHostNotFound(socketEx))
                {
                    throw new HostNotFoundException();
                }
                Tracer.WarningMsg("Socket exception in SnmpGet", socketEx);
                throw;
            }
            return snmpVariables;
        }

        public override ISnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");
            try
            {
                var response = v2Manager.GetNext(device.HostAddress, objectIdentifier, timeout);
                // An empty GET-NEXT reply is reported as a no-such-instance variable for the OID
                // that was asked for, not as null.
                if (response.Count > 0)
                {
                    var returnedVariable = response[0];
                    // GET-NEXT answers with the following OID in the tree, so the result is
                    // converted without comparing its OID to the request.
                    return snmpTypeConverter.ConvertTo(returnedVariable);
                }
                return NtwNoSuchInstanceExceptionSnmpVariable.Create(objectIdentifier);
            }
            catch (SnmpManagementException e)
            {
                HandleSnmpManagementException(e, new List<string> { objectIdentifier });
            }
            catch (SocketException socketEx)
            {
                if (ExceptionResolvesToHostNotFound(socketEx))
                {
                    throw new HostNotFoundException();
                }
                Tracer.WarningMsg("Socket exception in SnmpGet", socketEx);
                throw;
            }
            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && v2Manager != null)
            {
                v2Manager.Dispose();
                v2Manager = null;
            }
        }

        /// <summary>
        /// A management exception that carries no SNMP message is treated as a timeout.
        /// </summary>
        private static bool ExceptionResolvesToTimeout(SnmpManagementException exception)
        {
            return exception.SnmpMessage == null;
        }

        /// <summary>
        /// Maps a library management exception to an adapter exception and always throws. A null
        /// message gives DeviceTimeoutException. A Response PDU with tooBig gives
        /// SnmpTooBigErrorException, and one with noSuchName gives SnmpNoSuchNameException.
        /// Anything else, including other Response error statuses, which are only logged, gives
        /// SnmpException.
        /// </summary>
        private static void HandleSnmpManagementException(SnmpManagementException e, IEnumerable<string> objectIdentifiers)
        {
            Tracer.DebugMsg("SnmpManagementException in SnmpGet");
            if (ExceptionResolvesToTimeout(e))
            {
                Tracer.DebugMsg("Throwing DeviceTimeoutException");
                throw new DeviceTimeoutException(e.Message);
            }
            if (e.SnmpMessage.PDU.Type == PduBase.SnmpPduType.Response)
            {
                var errorPdu = e.SnmpMessage.PDU as ResponsePdu;
                if (errorPdu != null)
                {
                    if (errorPdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.tooBig)
                    {
                        Tracer.InfoMsg("Snmp tooBig error");
                        var exception = new SnmpTooBigErrorException(e.Message);
                        // Records on the thrown exception how many OIDs the failed request held,
                        // e.g. 40 for a 40-OID GET.
                        exception.AttemptedGetOidCount = objectIdentifiers.Count();
                        throw exception;
                    }
                    if (errorPdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.noSuchName)
                    {
                        Tracer.InfoMsg("Snmp noSuchName error");
                        throw new SnmpNoSuchNameException(e.Message);
                    }
                    Tracer.InfoMsg("Error status " + errorPdu.ErrorStatus);
                }
            }
            Tracer.InfoMsg("Throwing SnmpException");
            throw new SnmpException(e.Message);
        }

        private ISnmpVariable ProcessReturnedValue(string requestOid, SnmpVariable snmpVariable)
        {
            // Plain string comparison: a reply for 1.3.6.1.2.1.1.5.0 to a request for
            // 1.3.6.1.2.1.1.4.0 does not match, so the requested OID is returned as
            // no-such-instance instead of the reply's value.
            if (requestOid != snmpVariable.ObjectIdentifier)
            {
                Tracer.InfoMsg("Request oid is different than response oid - " + requestOid + " - " + snmpVariable.ObjectIdentifier);
                return NtwNoSuchInstanceExceptionSnmpVariable.Create(requestOid);
            }
            return snmpTypeConverter.ConvertTo(snmpVariable);
        }

        private IEnumerable<ISnmpVariable> ProcessReturnedValues(SnmpVariableCollection snmpVariableCollection, string[] oidArray)
        {
            var snmpVariables = new List<ISnmpVariable>();
            // Loops over the request rather than the reply, so the result has one entry per
            // requested OID, in request order.
            for (int i = 0; i < oidArray.Length; i++)
            {
                try
                {
                    var requestedOid = oidArray[i];
                    var snmpVariable = snmpVariableCollection[i];
                    snmpVariables.Add(ProcessReturnedValue(requestedOid, snmpVariable));
                }
                catch (ArgumentOutOfRangeException)
                {
                    // When the reply holds fewer variables than were requested and its indexer
                    // throws ArgumentOutOfRangeException, the requested OID gets a placeholder;
                    // e.g. 3 OIDs sent and 2 returned gives a placeholder in third place.
                    snmpVariables.Add(NtwNoSuchInstanceExceptionSnmpVariable.Create(oidArray[i]));
                }
            }
            return snmpVariables;
        }
    }
}
