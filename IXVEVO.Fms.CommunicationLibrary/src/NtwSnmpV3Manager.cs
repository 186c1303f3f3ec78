/*
 * Runs SNMPv3 Get and GetNext requests through a library IManager and returns the results as
 * NtwSnmpVariable objects built by NtwSnmpTypeConverter. Library failures are mapped onto this
 * project's exception types. Timeouts become DeviceTimeoutException, host-not-found socket errors
 * become HostNotFoundException, and authorization or USM report errors become
 * SnmpCredentialException. Anything else becomes SnmpException carrying only the original message.
 * The IManager is owned by this object and released by Dispose, after which the field is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;
using IXVEVO.Fms.CommunicationLibrary.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

// ReSharper disable once CheckNamespace

namespace IXVEVO.Fms.CommunicationLibrary
{
    public class NtwSnmpV3Manager : NtwSnmpProtocolManager, INtwSnmpProtocolManager
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwSnmpV3Manager));

        /// <summary>
        /// OID that a USM report PDU names when the agent does not know the user; it is compared by
        /// exact string equality.
        /// </summary>
        internal const string UsmStatsUnknownUserNames = "1.3.6.1.6.3.15.1.1.3.0";
        /// <summary>
        /// OID that a USM report PDU names when the authentication digest did not match; it is also
        /// compared by exact string equality.
        /// </summary>
        internal const string UsmStatsWrongDigests = "1.3.6.1.6.3.15.1.1.5.0";

        private IManager v3Manager;

        /// <summary>
        /// Turns each library SnmpVariable into an NtwSnmpVariable; it is created once per manager
        /// in the constructor.
        /// </summary>
        private readonly INtwSnmpTypeConverter snmpTypeConverter;

        internal NtwSnmpV3Manager(IManager v3Manager)
        {
            this.v3Manager = v3Manager;
            this.snmpTypeConverter = new NtwSnmpTypeConverter();
        }

        public IEnumerable<NtwSnmpVariable> SnmpGet(DeviceAddress device,
                                                               IEnumerable<string> objectIdentifiers,
                                                               int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            // An empty OID list is rejected here, before any request reaches the device.
            Guard.ArgumentListNotNullOrEmpty(objectIdentifiers, "objectIdentifiers");

            var resultValues = new List<NtwSnmpVariable>();
            try
            {
                // All OIDs go in one request, and results are added in the order the library's
                // collection enumerates them.
                SnmpVariableCollection ntwSnmpVariables = this.v3Manager.Get(device.HostAddress, objectIdentifiers.ToArray(), timeout);

                foreach (SnmpVariable ntwSnmpVar in ntwSnmpVariables)
                {
                    resultValues.Add(this.snmpTypeConverter.ConvertTo(ntwSnmpVar));
                }
            }
            catch (NetToolWorks.Snmp.SnmpException snmpException)
            {
                // The library's own SnmpException counts as a timeout only when its message
                // contains the text "Timeout"; the match is case-sensitive.
                if (ExceptionResolvesToTimeout(snmpException))
                {
                    throw new DeviceTimeoutException(snmpException.Message);
                }

                // Only the message carries over; the library exception is not attached as an inner
                // exception.
                throw new SnmpException(snmpException.Message);
            }
            catch (SocketException socketException)
            {
                if (ExceptionResolvesToHostNotFound(socketException))
                {
                    throw new HostNotFoundException();
                }

                // Other socket errors are rethrown unchanged, keeping their original stack trace.
                throw;
            }
            catch (SnmpManagementException snmpManagementException)
            {
                // This test must run before the credential checks. A null SnmpMessage means
                // timeout here, and ExceptionResolvesToUnknownUser and
                // ExceptionResolvesToWrongDigests read SnmpMessage.PDU without a null check.
                if (ExceptionResolvesToTimeout(snmpManagementException))
                {
                    Tracer.InfoMsg("Snmp v3 SNMPManagementException - throwing DeviceTimeoutException");
                    throw new DeviceTimeoutException(snmpManagementException.Message);
                }

                // Any of the three tests maps to SnmpCredentialException. For example, a report
                // PDU with ErrorStatus NoError whose only variable is UsmStatsWrongDigests makes
                // the third test true.
                if (ExceptionResolvesToAuthorizationError(snmpManagementException) ||
                    ExceptionResolvesToUnknownUser(snmpManagementException) ||
                    ExceptionResolvesToWrongDigests(snmpManagementException))
                {
                    throw new SnmpCredentialException(snmpManagementException.Message);
                }

                throw new SnmpException(snmpManagementException.Message);
            }

            return resultValues;
        }

        public NtwSnmpVariable SnmpGetNext(DeviceAddress device,
                                                          String objectIdentifier,
                                                          int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");

            try
            {
                SnmpVariableCollection ntwSnmpVariables = this.v3Manager.GetNext(device.HostAddress, 
                                                                                 objectIdentifier, 
                                                                                 timeout);

                // Only the first variable of the returned collection is converted and returned.
                return this.snmpTypeConverter.ConvertTo(ntwSnmpVariables[0]);
            }
            catch (NetToolWorks.Snmp.SnmpException snmpException)
            {
                if (ExceptionResolvesToTimeout(snmpException))
                {
                    throw new DeviceTimeoutException(snmpException.Message);
                }

                throw new SnmpException(snmpException.Message);
            }
            catch (SocketException socketException)
            {
                if (ExceptionResolvesToHostNotFound(socketException))
                {
                    throw new HostNotFoundException();
                }

                throw;
            }
            catch (SnmpManagementException snmpManagementException)
            {
                // Same order as in SnmpGet: the timeout test guards the later checks against a
                // null SnmpMessage.
                if (ExceptionResolvesToTimeout(snmpManagementException))
                {
                    Tracer.InfoMsg("Snmp v3 SNMPManagementException - throwing DeviceTimeoutException");
                    throw new DeviceTimeoutException(snmpManagementException.Message);
                }

                if (ExceptionResolvesToAuthorizationError(snmpManagementException) ||
                    ExceptionResolvesToUnknownUser(snmpManagementException) ||
                    ExceptionResolvesToWrongDigests(snmpManagementException))
                {
                    throw new SnmpCredentialException(snmpManagementException.Message);
                }

                throw new SnmpException(snmpManagementException.Message);
            }
        }

        public SnmpVersion VersionType
        {
            get { return SnmpVersion.Version3; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting v3Manager to null makes a second Dispose a no-op. SnmpGet and SnmpGetNext must
        /// not be called afterwards, because they use v3Manager directly.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.v3Manager != null)
                {
                    this.v3Manager.Dispose();
                    this.v3Manager = null;
                }
            }
        }

        private static bool ExceptionResolvesToTimeout(NetToolWorks.Snmp.SnmpException exception)
        {
            return exception.Message.Contains("Timeout");
        }

        private static bool ExceptionResolvesToTimeout(SnmpManagementException exception)
        {
            // Any management exception without an SnmpMessage is treated as a timeout, whatever
            // its cause.
            return exception.SnmpMessage == null;
        }

        private static bool ExceptionResolvesToUnknownUser(SnmpManagementException exception)
        {
            // Only report PDUs qualify; a response PDU or any other type returns false.
            if (exception.SnmpMessage.PDU.Type == SnmpPduTypes.V2ReportRequest)
            {
                // In SNMPv3 an authentication error can result in a report PDU indicating a unknown user
                var reportPdu = exception.SnmpMessage.PDU as ReportPdu;

                // A report with a status other than NoError returns false, as does a PDU that is
                // not a ReportPdu despite its type.
                if (reportPdu != null &&
                    reportPdu.ErrorStatus == SnmpErrorStatus.NoError)
                {
                    // If there is a varbind qualifier, it should be "unknown user name"
                    SnmpVariableCollection variables = reportPdu.Variables;

                    foreach (SnmpVariable var in variables)
                    {
                        // Returns true if any variable names UsmStatsUnknownUserNames; the
                        // variable's value is not read.
                        if (var.ObjectIdentifier == UsmStatsUnknownUserNames)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            return false;
        }

        private static bool ExceptionResolvesToWrongDigests(SnmpManagementException exception)
        {
            // Same shape as ExceptionResolvesToUnknownUser, but matching UsmStatsWrongDigests
            // instead.
            if (exception.SnmpMessage.PDU.Type == SnmpPduTypes.V2ReportRequest)
            {
                // In SNMPv3 an authentication error can result in a report PDU indicating a wrong digest

                var reportPdu = exception.SnmpMessage.PDU as ReportPdu;

                if (reportPdu != null &&
                    reportPdu.ErrorStatus == SnmpErrorStatus.NoError)
                {
                    // If there is a varbind qualifier, it should be "wrong digest"
                    SnmpVariableCollection variables = reportPdu.Variables;

                    foreach (SnmpVariable var in variables)
                    {
                        if (var.ObjectIdentifier == UsmStatsWrongDigests)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            return false;
        }

        private static bool ExceptionResolvesToAuthorizationError(SnmpManagementException exception)
        {
            // This is the only one of the three credential tests that tolerates a null
            // SnmpMessage.
            if (exception.SnmpMessage == null)
            {
                return false;
            }

            // V2 & V3 errors are transported by a Response PDU

            if (exception.SnmpMessage.PDU.Type == SnmpPduTypes.V2Response)
            {
                // Requires both the V2Response type and a ResponsePdu instance. Only ErrorStatus
                // AuthorizationError returns true, so any other error status falls through to a
                // plain SnmpException in the callers.
                var pdu = exception.SnmpMessage.PDU as ResponsePdu;

                if (pdu == null)
                {
                    return false;
                }

                // See if the Response PDU indicates that the request was not authorized 

                if (pdu.ErrorStatus == SnmpErrorStatus.AuthorizationError)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
