/*
 * Converts a NetToolWorks SnmpVariable into the matching NtwSnmpVariable subclass, chosen by the
 * variable's Type. Each wrapper class builds itself through its static Create from the library
 * variable. Fifteen type values are mapped; any other value, and a null input, is rejected with an
 * exception instead of a result.
 */
using System;
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;
using IXVEVO.Fms.CommunicationLibrary.Utility;
using NtwSnmpVariable = IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables.NtwSnmpVariable;

namespace IXVEVO.Fms.CommunicationLibrary {

    internal class NtwSnmpTypeConverter : INtwSnmpTypeConverter {

        #region INtwSnmpTypeConverter Members

        /// <summary>
        /// Public entry point for the interface; all the work, including the null check, happens in
        /// CreateVariable.
        /// </summary>
        public NtwSnmpVariable ConvertTo(NetToolWorks.Snmp.SnmpVariable snmpVariable) {
            NtwSnmpVariable ntwSnmpVariable = CreateVariable(snmpVariable);
            return ntwSnmpVariable;
        }

        private static NtwSnmpVariable CreateVariable(NetToolWorks.Snmp.SnmpVariable snmpVariable) {
            // A null variable fails here before its Type is read in the switch.
            Guard.ArgumentNotNull(snmpVariable, "snmpVariable");

            switch (snmpVariable.Type) {
                case NetToolWorks.Snmp.SnmpVariableType.Counter32:
                    return NtwCounter32SnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Counter64:
                    return NtwCounter64SnmpVariable.Create(snmpVariable);

                // EndOfMibView, NoSuchInstance and NoSuchObject are returned as ordinary variable
                // objects, not thrown, so callers must check the returned type to detect them.
                case NetToolWorks.Snmp.SnmpVariableType.EndOfMibView:
                    return NtwEndOfMibViewExceptionSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Gauge32:
                    return NtwGauge32SnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.IpAddress:
                    return NtwIPAddressSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Integer:
                    return NtwIntegerSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Nsap:
                    return NtwNsapSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.NoSuchInstance:
                    return NtwNoSuchInstanceExceptionSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.NoSuchObject:
                    return NtwNoSuchObjectExceptionSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.ObjectIdentifier:
                    return NtwObjectIdentifierSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.OctetString:
                    return NtwOctetStringSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Opaque:
                    return NtwOpaqueSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.TimeTicks:
                    return NtwTimeTicksSnmpVariable.Create(snmpVariable);

                // The Unsigned32 wire type maps to NtwUnsignedIntegerSnmpVariable.
                case NetToolWorks.Snmp.SnmpVariableType.Unsigned32:
                    return NtwUnsignedIntegerSnmpVariable.Create(snmpVariable);

                case NetToolWorks.Snmp.SnmpVariableType.Null:
                    return NtwNullSnmpVariable.Create(snmpVariable);

                // Any Type value not listed above ends the conversion with an ArgumentException
                // naming snmpVariable.
                default:
                    throw new ArgumentException("Unknown type", "snmpVariable");
            }
        }

        #endregion

    }
}
