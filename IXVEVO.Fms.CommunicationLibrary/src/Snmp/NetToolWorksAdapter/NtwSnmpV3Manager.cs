/*
 * Serves SNMP v3 GET and GET-NEXT requests through a NetToolWorks manager, converting returned
 * variables to this adapter's types and translating failures into adapter exceptions. Both request
 * methods handle three failure kinds the same way. A library SnmpException whose message mentions
 * a timeout becomes DeviceTimeoutException, and a socket error classed as host-not-found becomes
 * HostNotFoundException. Management exceptions are sorted into timeout, credential and general
 * SNMP errors. Credential problems are recognised from an authorizationError response, or from a
 * Report PDU naming one of the two USM statistics OIDs declared here. The wrapped manager is owned
 * here and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using PDU = NetToolWorks.Snmp.PduBase;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwSnmpV3Manager : NtwSnmpProtocolManager
    {
        /// <summary>
        /// Report PDUs carrying these USM statistics OIDs signal an unknown user name or a wrong
        /// message digest; the checks below match them as exact strings, including the trailing .0.
        /// </summary>
        internal const string UsmStatsUnknownUserNames = "1.3.6.1.6.3.15.1.1.3.0";
        internal const string UsmStatsWrongDigests = "1.3.6.1.6.3.15.1.1.5.0";
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwSnmpV3Manager));

        private readonly INtwSnmpTypeConverter snmpTypeConverter;
        private IManager v3Manager;

        internal NtwSnmpV3Manager(IManager v3Manager)
        {
            this.v3Manager = v3Manager;
            snmpTypeConverter = new NtwSnmpTypeConverter();
        }

        public override SnmpVersion VersionType
        {
            get
            {
                return SnmpVersion.Version3;
            }
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike the v2c manager, this does not match replies to the requested OIDs: each returned
        /// variable is converted in reply order, so the result count follows the reply, not the
        /// request.
        /// </summary>
        public override IEnumerable<ISnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(objectIdentifiers, "objectIdentifiers");
            var snmpVariables = new List<ISnmpVariable>();
            try
            {
                var response = v3Manager.Get(device.HostAddress, objectIdentifiers.ToArray(), timeout);
                foreach (SnmpVariable returnedVariable in response)
                {
                    snmpVariables.Add(snmpTypeConverter.ConvertTo(returnedVariable));
                }
            }
            catch (NetToolWorks.Snmp.SnmpException e)
            {
                if (ExceptionResolvesToTimeout(e))
                {
                    throw new DeviceTimeoutException(e.Message);
                }
                throw new SnmpException(e.Message);
            }
            catch (SocketException socketEx)
            {
                if (ExceptionResolvesToHostNotFound(socketEx))
                {
                    throw new HostNotFoundException();
                }
                // Socket errors not classed as host-not-found are rethrown unchanged.
                throw;
            }
            catch (SnmpManagementException e)
            {
                // The null-message timeout check must come first, because the unknown-user and
                // wrong-digest checks read SnmpMessage.PDU without testing it for null.
                if (ExceptionResolvesToTimeout(e))
                {
                    Tracer.InfoMsg("Snmp v3 SNMPManagementException - throwing DeviceTimeoutException");
                    throw new DeviceTimeoutException(e.Message);
                }
                // Any of the three credential conditions, e.g. a Report listing
                // 1.3.6.1.6.3.15.1.1.5.0, becomes SnmpCredentialException; other management errors
                // become SnmpException.
                if (ExceptionResolvesToAuthorizationError(e) || (ExceptionResolvesToUnknownUser(e)) || (ExceptionResolvesToWrongDigests(e)))
                {
                    throw new SnmpCredentialException(e.Message);
                }
                throw new SnmpException(e.Message);
            }

            return snmpVariables;
        }

        public override ISnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");
            try
            {
                var response = v3Manager.GetNext(device.HostAddress, objectIdentifier, timeout);
                // Only the first returned variable is used; GET-NEXT answers with the next OID in
                // the tree, so it is not compared with the request.
                return snmpTypeConverter.ConvertTo(response[0]);
            }
            catch (NetToolWorks.Snmp.SnmpException e)
            {
                if (ExceptionResolvesToTimeout(e))
                {
                    throw new DeviceTimeoutException(e.Message);
                }
                throw new SnmpException(e.Message);
            }
            catch (SocketException socketEx)
            {
                if (ExceptionResolvesToHostNotFound(socketEx))
                {
                    throw new HostNotFoundException();
                }
                throw;
            }
            catch (SnmpManagementException e)
            {
                if (ExceptionResolvesToTimeout(e))
                {
                    Tracer.InfoMsg("Snmp v3 SNMPManagementException - throwing DeviceTimeoutException");
                    throw new DeviceTimeoutException(e.Message);
                }
                if (ExceptionResolvesToAuthorizationError(e) || (ExceptionResolvesToUnknownUser(e)) || (ExceptionResolvesToWrongDigests(e)))
                {
                    throw new SnmpCredentialException(e.Message);
                }
                throw new SnmpException(e.Message);
            }
        }

        /// <summary>
        /// Disposes the wrapped manager once and nulls the field, so later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && v3Manager != null)
            {
                v3Manager.Dispose();
                v3Manager = null;
            }
        }

        /// <summary>
        /// True only for a Response PDU whose error status is authorizationError; a null message,
        /// another PDU type or another status gives false.
        /// </summary>
        private static bool ExceptionResolvesToAuthorizationError(SnmpManagementException exception)
        {
            if (((exception.SnmpMessage != null) && (exception.SnmpMessage.PDU.Type == PDU.SnmpPduType.Response)))
            {
                var errorPdu = exception.SnmpMessage.PDU as ResponsePdu;
                if (errorPdu == null)
                {
                    return false;
                }
                if (errorPdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.authorizationError)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Case-sensitive substring test on the message: "Request Timeout" matches, but "timed out"
        /// does not.
        /// </summary>
        private static bool ExceptionResolvesToTimeout(NetToolWorks.Snmp.SnmpException exception)
        {
            if (exception.Message.Contains("Timeout"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chosen by the static exception type; a management exception without an SNMP message is
        /// treated as a timeout.
        /// </summary>
        private static bool ExceptionResolvesToTimeout(SnmpManagementException exception)
        {
            if (exception.SnmpMessage == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks only at Report PDUs whose error status is noError, and returns true if any
        /// reported variable has the unknown-user-names OID. A Report with another status gives
        /// false. The message must be non-null.
        /// </summary>
        private static bool ExceptionResolvesToUnknownUser(SnmpManagementException exception)
        {
            if (exception.SnmpMessage.PDU.Type == PDU.SnmpPduType.Report)
            {
                var reportPdu = exception.SnmpMessage.PDU as ReportPdu;
                if (reportPdu != null && reportPdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.noError)
                {
                    foreach (SnmpVariable variable in reportPdu.Variables)
                    {
                        if (variable.ObjectIdentifier == UsmStatsUnknownUserNames)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Same scan as ExceptionResolvesToUnknownUser but for the wrong-digests OID, with the same
        /// need for a non-null message.
        /// </summary>
        private static bool ExceptionResolvesToWrongDigests(SnmpManagementException exception)
        {
            if (exception.SnmpMessage.PDU.Type == PDU.SnmpPduType.Report)
            {
                var reportPdu = exception.SnmpMessage.PDU as ReportPdu;
                if (reportPdu != null && reportPdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.noError)
                {
                    foreach (SnmpVariable variable in reportPdu.Variables)
                    {
                        if (variable.ObjectIdentifier == UsmStatsWrongDigests)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
    }
}
