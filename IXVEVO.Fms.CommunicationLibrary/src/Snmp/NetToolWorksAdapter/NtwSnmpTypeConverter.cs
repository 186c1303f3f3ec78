/*
 * Converts variables between the program's ISnmpVariable and the library's SnmpVariable by
 * switching on the type enum of each side. The outgoing path casts Value to the exact CLR type
 * each library constructor takes. The incoming path hands the variable to a per-type static Create
 * method. The class keeps no state, so each manager can hold its own instance without any
 * call-order rules.
 */
using System;
using NetToolWorks.Snmp;
using IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    /// <summary>
    /// Translates between the program's ISnmpVariable and the library's SnmpVariable in both
    /// directions.
    /// </summary>
    internal class NtwSnmpTypeConverter : INtwSnmpTypeConverter
    {
        /// <summary>
        /// The casts assume Value already holds the matching CLR type (e.g. uint for Counter32); a
        /// mismatch throws InvalidCastException, and a null value throws for the numeric types.
        /// </summary>
        public SnmpVariable ConvertFrom(ISnmpVariable snmpVariable)
        {
            // Checked before the switch dereferences the argument to read its type.
            Guard.ArgumentNotNull(snmpVariable, "snmpVariable");
            switch (snmpVariable.SnmpOidType)
            {
                case SnmpOidType.Counter32:
                    // These casts unbox, so the boxed type must match exactly: a Value of 5u
                    // works, but a boxed int 5 throws InvalidCastException even though the number
                    // fits.
                    return new SnmpCounter32Variable(snmpVariable.ObjectIdentifier, (UInt32)snmpVariable.Value);
                case SnmpOidType.Counter64:
                    // Counter64 needs a boxed ulong; a boxed uint such as 7u is rejected even
                    // though it would fit.
                    return new SnmpCounter64Variable(snmpVariable.ObjectIdentifier, (UInt64)snmpVariable.Value);
                case SnmpOidType.EndOfMibViewException:
                    // The exception-marker types and Null carry only the OID, so whatever is in
                    // Value is ignored.
                    return new SnmpEndOfMibViewExceptionVariable(snmpVariable.ObjectIdentifier);
                case SnmpOidType.Gauge32:
                    return new SnmpGauge32Variable(snmpVariable.ObjectIdentifier, (UInt32)snmpVariable.Value);
                case SnmpOidType.IPAddress:
                    // A null Value passes a string cast without error, so for the string-based
                    // types null reaches the library constructor instead of failing here.
                    return new SnmpIPAddressVariable(snmpVariable.ObjectIdentifier, (string)snmpVariable.Value);
                case SnmpOidType.Integer:
                    // Integer is the one signed numeric type; a boxed uint here throws.
                    return new SnmpIntegerVariable(snmpVariable.ObjectIdentifier, (int)snmpVariable.Value);
                case SnmpOidType.Nsap:
                    return new SnmpNSAPVariable(snmpVariable.ObjectIdentifier, (string)snmpVariable.Value);
                case SnmpOidType.NoSuchInstanceException:
                    return new SnmpNoSuchInstanceExceptionVariable(snmpVariable.ObjectIdentifier);
                case SnmpOidType.NoSuchObjectException:
                    return new SnmpNoSuchObjectExceptionVariable(snmpVariable.ObjectIdentifier);
                case SnmpOidType.ObjectIdentifier:
                    return new SnmpObjectIdentifierVariable(snmpVariable.ObjectIdentifier, (string)snmpVariable.Value);
                case SnmpOidType.OctetString:
                    // OctetString is the only case that takes a byte array; a string Value throws
                    // InvalidCastException.
                    return new SnmpOctetStringVariable(snmpVariable.ObjectIdentifier, (byte[])snmpVariable.Value);
                case SnmpOidType.Opaque:
                    // Opaque is carried as a string here, not as bytes like OctetString.
                    return new SnmpOpaqueVariable(snmpVariable.ObjectIdentifier, (string)snmpVariable.Value);
                case SnmpOidType.TimeTicks:
                    return new SnmpTimeTicksVariable(snmpVariable.ObjectIdentifier, (UInt32)snmpVariable.Value);
                case SnmpOidType.UnsignedInteger:
                    // TimeTicks and UnsignedInteger both expect a boxed uint, the same as
                    // Counter32 and Gauge32.
                    return new SnmpUnsignedIntegerVariable(snmpVariable.ObjectIdentifier, (UInt32)snmpVariable.Value);
                case SnmpOidType.Null:
                    // Null needs no value.
                    return new SnmpNullVariable(snmpVariable.ObjectIdentifier);
                default:
                    // Any SnmpOidType added later must get a case here, or conversion fails with
                    // this exception.
                    throw new ArgumentException("SNMP variable has an unknown type=" + snmpVariable.SnmpOidType, "snmpVariable");
            }
        }

        /// <summary>
        /// Preconditions: snmpVariable is non-null, and its Type is one of the listed cases or an
        /// ArgumentException follows.
        /// </summary>
        public ISnmpVariable ConvertTo(SnmpVariable snmpVariable)
        {
            // The null check is done in CreateVariable, not here.
            return CreateVariable(snmpVariable);
        }

        /// <summary>
        /// Each Create re-checks the type, so a mismatch between this switch and a Create method
        /// shows up as an ArgumentException.
        /// </summary>
        private static ISnmpVariable CreateVariable(SnmpVariable snmpVariable)
        {
            Guard.ArgumentNotNull(snmpVariable, "snmpVariable");
            // The two enums name some members differently, e.g. the library's IpAddress and
            // NSAPAddress match the program's IPAddress and Nsap, so each case is paired by
            // meaning, not by name.
            switch (snmpVariable.Type)
            {
                case SnmpVariableType.Counter32:
                    return NtwCounter32SnmpVariable.Create(snmpVariable);
                case SnmpVariableType.Counter64:
                    return NtwCounter64SnmpVariable.Create(snmpVariable);
                case SnmpVariableType.EndOfMibViewException:
                    return NtwEndOfMibViewExceptionSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.Gauge32:
                    return NtwGauge32SnmpVariable.Create(snmpVariable);
                case SnmpVariableType.IpAddress:
                    return NtwIPAddressSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.Integer:
                    return NtwIntegerSnmpVariable.Create(snmpVariable);
                // The library's NSAPAddress type maps to the Nsap variable.
                case SnmpVariableType.NSAPAddress:
                    return NtwNsapSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.NoSuchInstanceException:
                    return NtwNoSuchInstanceExceptionSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.NoSuchObjectException:
                    return NtwNoSuchObjectExceptionSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.ObjectIdentifier:
                    return NtwObjectIdentifierSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.OctetString:
                    return NtwOctetStringSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.Opaque:
                    return NtwOpaqueSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.TimeTicks:
                    return NtwTimeTicksSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.UnsignedInteger:
                    return NtwUnsignedIntegerSnmpVariable.Create(snmpVariable);
                case SnmpVariableType.Null:
                    return NtwNullSnmpVariable.Create(snmpVariable);
                default:
                    // Unlike the message in ConvertFrom, this one does not include the offending
                    // type value.
                    throw new ArgumentException("Unknown type", "snmpVariable");
            }
        }
    }
}
