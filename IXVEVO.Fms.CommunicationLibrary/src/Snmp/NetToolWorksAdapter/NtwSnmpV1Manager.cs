/*
 * Adapts a NetToolWorks IManager to SNMP version 1 Get and GetNext requests, converting each
 * answered library variable into an ISnmpVariable through an INtwSnmpTypeConverter. Both request
 * methods translate library failures the same way. A NoSuchName error response becomes a
 * NoSuchInstance variable for the requested OID, and a management exception with no SNMP message
 * becomes a DeviceTimeoutException. Other management exceptions become SnmpException, and socket
 * errors that resolve to an unknown host become HostNotFoundException. The instance owns the
 * injected manager and releases it through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwSnmpV1Manager : NtwSnmpProtocolManager, ISnmpProtocolManager, IDisposable
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwSnmpV1Manager));
        /// <summary>
        /// Built in the constructor and used to convert every answered library variable.
        /// </summary>
        private readonly INtwSnmpTypeConverter snmpTypeConverter;
        /// <summary>
        /// Owned by this instance and released by Dispose(bool).
        /// </summary>
        private IManager manager;

        internal NtwSnmpV1Manager(IManager manager)
        {
            Guard.ArgumentNotNull(manager, "manager");
            this.manager = manager;
            this.snmpTypeConverter = new NtwSnmpTypeConverter();
        }

        /// <summary>
        /// Gets the version of this Snmp protocol manager.
        /// </summary>
        /// <value>The version of this Snmp protocol manager.</value>
        public override SnmpVersion VersionType
        {
            get { return SnmpVersion.Version1; }
        }

        /// <summary>
        /// Releases the underlying Snmp manager.
        /// </summary>
        public override void Dispose()
        {
            // Dispose(true) releases the manager, and SuppressFinalize then tells the garbage
            // collector not to run a finalizer for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Issues an Snmp Get command to the given device for the given <paramref name="objectIdentifiers"/>.
        /// </summary>
        /// <param name="device">The <c>DeviceAddress</c> to which to issue the Snmp Get.</param>
        /// <param name="objectIdentifiers"> The OID list.</param>
        /// <param name="timeout"> The timeout.</param>
        /// <returns>The results of the Snmp Get as <c>ISnmpVariable</c> instances.</returns>
        public override IEnumerable<ISnmpVariable> SnmpGet(DeviceAddress device, IEnumerable<string> objectIdentifiers, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentListNotNullOrEmpty(objectIdentifiers, "objectIdentifiers");

            // Results are collected in request order, one entry per OID.
            var snmpVariableList = new List<ISnmpVariable>();
            foreach (string oid in objectIdentifiers)
            {
                try
                {
                    
                    Tracer.VerboseMsg("Calling Get with oid: " + oid);
                    // Each OID is sent as a separate Get, so N OIDs cost N round trips, and any
                    // thrown failure stops the loop and discards the results gathered so far.
                    var snmpVariableCollection = manager.Get(device.HostAddress, oid, timeout);
                    // Only the first variable of the returned collection is read, here and below.
                    Tracer.VerboseMsg("Returned oid is " + snmpVariableCollection[0].ObjectIdentifier);

                    // When the device answers with a different oid, report the requested oid as NoSuchInstance
                    if (oid != snmpVariableCollection[0].ObjectIdentifier)
                    {
                        Tracer.InfoMsg("Request oid is different than response oid - " + oid + " - " + snmpVariableCollection[0].ObjectIdentifier);
                        snmpVariableList.Add(NtwNoSuchInstanceExceptionSnmpVariable.Create(oid));
                    }
                    else
                    {
                        // A matching OID is converted to the library-neutral ISnmpVariable form.
                        snmpVariableList.Add(this.snmpTypeConverter.ConvertTo(snmpVariableCollection[0]));
                    }
                }
                catch (SnmpManagementException exception)
                {
                    // A NoSuchName response does not abort the loop: the OID gets a NoSuchInstance
                    // placeholder and the next OID is requested.
                    if (ExceptionResolvesToNoSuchInstance(exception))
                    {
                        var newvar = NtwNoSuchInstanceExceptionSnmpVariable.Create(oid);
                        Tracer.VerboseMsg("Returned oid is " + newvar.ObjectIdentifier);
                        snmpVariableList.Add(newvar);
                    }
                    else if (ExceptionResolvesToTimeout(exception))
                    {
                        // The exception carried no SNMP message, which ExceptionResolvesToTimeout
                        // treats as a timeout, and this aborts the whole Get.
                        Tracer.DebugMsg("Snmp v1 SNMPManagementException - throwing DeviceTimeoutException");
                        throw new DeviceTimeoutException(exception.Message);
                    }
                    else
                    {
                        // Any other management error, such as a response whose status is not
                        // NoSuchName, is rethrown as SnmpException carrying only the message text.
                        throw new SnmpException(exception.Message);
                    }
                }
                catch (SocketException socketException)
                {
                    if (ExceptionResolvesToHostNotFound(socketException))
                    {
                        // The original socket exception is not attached to the
                        // HostNotFoundException.
                        throw new HostNotFoundException();
                    }
                    Tracer.WarningMsg("Socket exception in SnmpGet", socketException);
                    // Other socket errors are logged and rethrown with throw;, which keeps the
                    // original stack trace.
                    throw;
                }
            }
            return snmpVariableList;
        }

        /// <summary>
        /// Issues an Snmp Get Next command to the given device for the given <paramref name="objectIdentifier"/>.
        /// </summary>
        /// <param name="device">The <c>DeviceAddress</c> to which to issue the Snmp Get.</param>
        /// <param name="objectIdentifier"> The OID.</param>
        /// <param name="timeout"> The timeout.</param>
        /// <returns>The result of the Snmp Get as a <c>SnmpVariable</c>.</returns>
        public override ISnmpVariable SnmpGetNext(DeviceAddress device, string objectIdentifier, int timeout)
        {
            Guard.ArgumentNotNull(device, "device");
            Guard.ArgumentNotNullOrWhiteSpace(objectIdentifier, "objectIdentifier");

            try
            {
                // GetNext asks for the OID after objectIdentifier, so the returned OID differs
                // from the request and, unlike in SnmpGet, is not compared with it.
                SnmpVariableCollection snmpVariableCollection = manager.GetNext(device.HostAddress, objectIdentifier, timeout);
                return snmpTypeConverter.ConvertTo(snmpVariableCollection[0]);
            }
            catch (SnmpManagementException exception)
            {
                // Same translation as SnmpGet, except that the NoSuchInstance placeholder is
                // returned directly.
                if (ExceptionResolvesToNoSuchInstance(exception))
                {
                    var newvar = NtwNoSuchInstanceExceptionSnmpVariable.Create(objectIdentifier);
                    Tracer.VerboseMsg("Returned oid is " + newvar.ObjectIdentifier);
                    return newvar;
                }
                if (ExceptionResolvesToTimeout(exception))
                {
                    Tracer.DebugMsg("Snmp v1 SNMPManagementException - throwing DeviceTimeoutException");
                    throw new DeviceTimeoutException(exception.Message);
                }
                throw new SnmpException(exception.Message);
            }
            catch (SocketException socketException)
            {
                if (ExceptionResolvesToHostNotFound(socketException))
                {
                    throw new HostNotFoundException();
                }
                Tracer.WarningMsg("Socket exception in SnmpGet", socketException);
                throw;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (manager != null)
                {
                    manager.Dispose();
                    // Nulling the field makes a second Dispose skip the manager that is already
                    // disposed.
                    manager = null;
                }
            }
        }

        /// <summary>
        /// True only when the exception carries a message whose PDU is a Response with error status
        /// NoSuchName. A missing message, another PDU type or another status gives false. The
        /// status is logged at debug level whenever a response PDU is present.
        /// </summary>
        private static bool ExceptionResolvesToNoSuchInstance(SnmpManagementException exception)
        {
            if (exception.SnmpMessage != null)
            {
                if (exception.SnmpMessage.PDU.Type == PduType.Response)
                {
                    var responsePdu = exception.SnmpMessage.PDU as ResponsePdu;
                    if (responsePdu != null)
                    {
                        Tracer.DebugMsg(responsePdu.ErrorStatus.ToString());
                        if (responsePdu.ErrorStatus == NetToolWorks.Snmp.SnmpErrorStatus.NoSuchName)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A management exception without an SNMP message counts as a timeout. The NoSuchInstance
        /// check runs first but returns false for a null message, so the order does not change the
        /// outcome.
        /// </summary>
        private static bool ExceptionResolvesToTimeout(SnmpManagementException exception)
        {
            return exception.SnmpMessage == null;
        }
    }
}
