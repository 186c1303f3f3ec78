/*
 * Performs SNMP v2c get and get-next through a wrapped NetToolWorks IManager and converts matching
 * replies through NtwSnmpTypeConverter. SnmpGet pairs the i-th reply with the i-th requested OID
 * and fills gaps or mismatches with NoSuchInstance placeholders, so a successful call returns one
 * result per requested OID, in request order. Library failures are translated: no reply becomes
 * DeviceTimeoutException, tooBig and noSuchName get their own exceptions, and host lookup failures
 * become HostNotFoundException. The instance owns the IManager and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;
using IXVEVO.Fms.CommunicationLibrary.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;
using NtwSnmpVariable = IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables.NtwSnmpVariable;

namespace IXVEVO.Fms.CommunicationLibrary {

    /// <summary>
    /// An SnmpManagementException never leaves this class, because each catch of it hands off to
    /// HandleSnmpManagementException, and that always throws a project exception.
    /// </summary>
    public class NtwSnmpV2CManager : NtwSnmpProtocolManager, INtwSnmpProtocolManager, IDisposable {

        #region  Instance Fields

        /// <summary>
        /// The NTW Snmp version 2C manager.
        /// </summary>
        private IManager v2Manager;

        /// <summary>
        /// One converter per manager, created in the constructor and used for every reply variable.
        /// </summary>
        private readonly INtwSnmpTypeConverter snmpTypeConverter;

        /// <summary>
        /// The instrumentation tracer.
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwSnmpV2CManager));

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NtwSnmpV2CManager"/> class.
        /// </summary>
        /// <param name="v2Manager">The ntw v2 manager.</param>
        internal NtwSnmpV2CManager(IManager v2Manager) {
            // Ownership of v2Manager passes to this instance; Dispose later disposes it.
            this.v2Manager = v2Manager;
            snmpTypeConverter = new NtwSnmpTypeConverter();
        }

        #endregion

        #region Public Members Not From Interfaces

        /// <summary>
        /// Requires a device and at least one OID. All OIDs go to the device in a single Get call,
        /// and the replies are matched back to the requests by position.
        /// </summary>
        public IEnumerable<NtwSnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout) {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(objectIdentifiers, "objectIdentifiers");

            var variables = new List<NtwSnmpVariable>();
            try {
                // Materializing once keeps the order sent to the device identical to the order
                // ProcessReturnedValues matches against.
                var oidArray = objectIdentifiers.ToArray();
                SnmpVariableCollection results = v2Manager.Get(device.HostAddress, oidArray, timeout);
                return ProcessReturnedValues(results, oidArray);
            }
            catch (SnmpManagementException e) {
                // HandleSnmpManagementException always throws, so control never continues past
                // this catch.
                HandleSnmpManagementException(e, objectIdentifiers);
            }
            catch (SocketException e) {
                // Host lookup failures become HostNotFoundException; all other socket errors are
                // logged as warnings and rethrown with their original stack.
                if (ExceptionResolvesToHostNotFound(e)) {
                    throw new HostNotFoundException();
                }

                Tracer.WarningMsg("Socket exception in SnmpGet", e);
                throw;
            }
            return variables;
        }

        /// <summary>
        /// Requires a device and a non-blank OID. The returned variable is the device's successor
        /// OID, so unlike SnmpGet its OID is not compared with the request.
        /// </summary>
        public NtwSnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout) {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");

            try {
                SnmpVariableCollection result = v2Manager.GetNext(device.HostAddress, objectIdentifier, timeout);
                // An empty reply yields a NoSuchInstance placeholder carrying the requested OID
                // rather than null.
                if (result.Count > 0) {
                    var snmpVariable = result[0];
                    return snmpTypeConverter.ConvertTo(snmpVariable);
                }
                else {
                    var nsIE = new NtwNoSuchInstanceExceptionSnmpVariable {
                        ObjectIdentifier = objectIdentifier,
                        SnmpOidType = SnmpOidType.NoSuchInstanceException
                    };
                    return nsIE;
                }
            }
            catch (SnmpManagementException e) {
                // The single OID is wrapped in a list so the shared handler can report a count of
                // 1 on tooBig.
                HandleSnmpManagementException(e, new List<string> { objectIdentifier });
            }
            catch (SocketException e) {
                if (ExceptionResolvesToHostNotFound(e)) {
                    throw new HostNotFoundException();
                }

                Tracer.WarningMsg("Socket exception in SnmpGet", e);
                throw;
            }
            return null;
        }

        public SnmpVersion VersionType {
            get { return SnmpVersion.Version2C; }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling v2Manager makes a second Dispose a no-op; after disposal SnmpGet and SnmpGetNext
        /// cannot work, since v2Manager is null.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (v2Manager != null) {
                    ((IDisposable)v2Manager).Dispose();
                    v2Manager = null;
                }
            }
        }

        #endregion

        #region Not for public consumption

        /// <summary>
        /// Maps a library exception to a project exception and always throws. A missing message
        /// counts as a timeout, a GetResponse with tooBig or noSuchName gets a specific exception,
        /// and everything else becomes SnmpException.
        /// </summary>
        private static void HandleSnmpManagementException(SnmpManagementException e, IEnumerable<string> objectIdentifiers) {
            Tracer.DebugMsg("SnmpManagementException in SnmpGet");
            // Must run first: when SnmpMessage is null, the PDU checks below would dereference
            // null.
            if (ExceptionResolvesToTimeout(e)) {
                Tracer.DebugMsg("Throwing DeviceTimeoutException");
                throw new DeviceTimeoutException(e.Message);
            }
            if (e.SnmpMessage.PDU.Type == SnmpPduType.GetResponse) {
                var responsePdu = e.SnmpMessage.PDU as ResponsePdu;
                if (responsePdu != null) {
                    if (responsePdu.ErrorStatus == SnmpErrorStatus.TooBig) {
                        Tracer.InfoMsg("Snmp tooBig error");
                        // AttemptedGetOidCount records how many OIDs were in the rejected request,
                        // e.g. 40 for a 40-OID SnmpGet, or 1 from SnmpGetNext.
                        var snmpTooBigException = new SnmpTooBigErrorException(e.Message) {
                            AttemptedGetOidCount = objectIdentifiers.Count()
                        };
                        throw snmpTooBigException;
                    }

                    if (responsePdu.ErrorStatus == SnmpErrorStatus.NoSuchName) {
                        Tracer.InfoMsg("Snmp noSuchName error");
                        throw new SnmpNoSuchNameException(e.Message);
                    }
                    else {
                        // Any other error status is only logged and falls through to the generic
                        // SnmpException below.
                        Tracer.InfoMsg("Error status " + responsePdu.ErrorStatus.ToString());
                    }
                }
            }
            Tracer.InfoMsg("Throwing SnmpException");
            throw new SnmpException(e.Message);
        }

        /// <summary>
        /// Processes the returned values.  If the string returned from device is different then 
        /// NoSuchInstance will be returned for that instance object id.
        /// </summary>
        /// <param name="snmpVariableCollection">The snmp variable collection.</param>
        /// <param name="oidArray">The oid array.</param>
        /// <returns></returns>
        private IEnumerable<NtwSnmpVariable> ProcessReturnedValues(SnmpVariableCollection snmpVariableCollection, string[] oidArray) {
            // Walks the requested OIDs by index. For example, if 3 OIDs are requested and the
            // device returns 2 variables, indexing position 2 throws ArgumentOutOfRangeException,
            // and a NoSuchInstance placeholder with the third OID is added. Replies beyond the
            // requested count are ignored.
            var list = new List<NtwSnmpVariable>();
            for (int i = 0; i < oidArray.Length; i++) {
                try {
                    string requestOid = oidArray[i];
                    SnmpVariable returnedVariable = snmpVariableCollection[i];
                    list.Add(ProcessReturnedValue(requestOid, returnedVariable));
                }
                catch (ArgumentOutOfRangeException) {
                    // no results are returned for this object id.
                    var nsiE = new NtwNoSuchInstanceExceptionSnmpVariable {
                        ObjectIdentifier = oidArray[i],
                        SnmpOidType = SnmpOidType.NoSuchInstanceException
                    };
                    list.Add(nsiE);
                }
            }
            return list;
        }

        private NtwSnmpVariable ProcessReturnedValue(string requestOid, SnmpVariable snmpVariable) {
            // An exact string comparison, so "1.3.6.1.2.1.1.1.0" and ".1.3.6.1.2.1.1.1.0" count as
            // different, and the request gets a NoSuchInstance placeholder instead of the device's
            // value.
            if (requestOid != snmpVariable.ObjectIdentifier) {
                Tracer.InfoMsg("Request oid is different than response oid - " + requestOid + " - " + snmpVariable.ObjectIdentifier);
                var nsiE = new NtwNoSuchInstanceExceptionSnmpVariable {
                    ObjectIdentifier = requestOid,
                    SnmpOidType = SnmpOidType.NoSuchInstanceException
                };
                return nsiE;
            }
            return snmpTypeConverter.ConvertTo(snmpVariable);
        }

        private static bool ExceptionResolvesToTimeout(SnmpManagementException exception) {
            // A SnmpManagementException without any message means no reply arrived, which this
            // class treats as a timeout.
            return exception.SnmpMessage == null;
        }

        #endregion
    }
}
