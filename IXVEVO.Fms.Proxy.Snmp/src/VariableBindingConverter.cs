/*
 * Turns an SnmpGetResponse from the communication library into the API's VariableBinding by
 * copying the OID, mapping the library's SnmpOidType to the API type enum, and rendering the value
 * as a string. Numeric kinds become invariant-culture text and octet strings become Base64. Object
 * identifier, NSAP and IP address values are copied as strings after a null check. EndOfMibView,
 * NoSuchInstance and NoSuchObject return with no value assigned, and unlisted kinds get a null
 * value.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    using System;
    using System.Globalization;

    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using IXVEVO.Fms.CommunicationLibrary;
    using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;

    public static class VariableBindingConverter
    {
        /// <summary>
        /// Convert SnmpGetResponse object into VariableBinding of SnmpRequestResponse
        /// </summary>
        /// <param name="getResponse"> SnmpGetResponse object to be converted</param>
        /// <returns>Returns the VariableBinding of SnmpRequestResponse object corresponding to the SnmpGetResponse </returns>
        public static VariableBinding ConvertToVariableBinding(SnmpGetResponse getResponse)
        {
            // All three inputs pass the Guard check before any cast is attempted.
            Guard.ArgumentNotNull(getResponse, "getResponse");
            Guard.ArgumentNotNull(getResponse.SnmpVariable, "getResponse.SnmpVariable");
            Guard.ArgumentNotNull(getResponse.ObjectIdentifierType, "getResponse.ObjectIdentifierType");

            // The type is mapped before the exception check, so EndOfMibView, NoSuchInstance and
            // NoSuchObject bindings still carry a type.
            VariableBinding variableBinding = new VariableBinding { oid = getResponse.SnmpVariable.ObjectIdentifier, type = ConvertToVariableBindingType(getResponse.ObjectIdentifierType) };
            if (getResponse.ObjectIdentifierType == global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.EndOfMibView ||
                getResponse.ObjectIdentifierType == global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.NoSuchInstance ||
                getResponse.ObjectIdentifierType == global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.NoSuchObject)
            {
                // Exception results return here without a value being assigned.
                return variableBinding;
            }

            var variable = getResponse.SnmpVariable;
            // Each case casts the variable to the concrete class for its kind. A variable whose
            // class does not match its ObjectIdentifierType throws InvalidCastException.
            switch (getResponse.ObjectIdentifierType)
            {
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Counter32:
                    // The invariant culture keeps number text independent of the thread's culture
                    // settings.
                    variableBinding.value = ((NtwCounter32SnmpVariable)variable).Value.ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Counter64:
                    variableBinding.value = ((NtwCounter64SnmpVariable)variable).Value.ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Integer:
                    variableBinding.value = ((NtwIntegerSnmpVariable)variable).Value.ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.ObjectIdentifier:
                    // ToString with a culture returns a string unchanged, so the only work here is
                    // GetGuardedValue's null check.
                    variableBinding.value = GetGuardedValue(((NtwObjectIdentifierSnmpVariable)variable).Value).ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.OctetString:
                    // The raw bytes are sent as Base64 so that binary content survives; for
                    // example, bytes 0x41 0x42 become "QUI=".
                    variableBinding.value = Convert.ToBase64String(((NtwOctetStringSnmpVariable)variable).GetValueBytes());
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.TimeTicks:
                    variableBinding.value = ((NtwTimeTicksSnmpVariable)variable).Value.ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.UnsignedInteger:
                    variableBinding.value = ((NtwUnsignedIntegerSnmpVariable)variable).Value.ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Nsap:
                    variableBinding.value = GetGuardedValue(((NtwNsapSnmpVariable)variable).Value).ToString(CultureInfo.InvariantCulture);
                    break;

                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.IpAddress:
                    variableBinding.value = GetGuardedValue(((NtwIPAddressSnmpVariable)variable).Value).ToString(CultureInfo.InvariantCulture);
                    break;

                // DisplayString lands here and gets a null value, even though
                // ConvertToVariableBindingType gives it its own type.
                default:
                    variableBinding.value = null;
                    break;
            }

            return variableBinding;
        }

        /// <summary>
        /// Returns its argument unchanged after Guard.ArgumentNotNull, so a null value string goes
        /// through the same check as the inputs instead of reaching ToString.
        /// </summary>
        private static string GetGuardedValue(string snmpVariableValue)
        {
            Guard.ArgumentNotNull(snmpVariableValue, "SnmpVariableValue");
            return snmpVariableValue;
        }

        /// <summary>
        /// Maps each library kind to the API member with the matching name, apart from the cases
        /// noted below.
        /// </summary>
        private static type ConvertToVariableBindingType(global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType oidType)
        {
            switch (oidType)
            {
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Counter32:
                    return type.Counter32;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Counter64:
                    return type.Counter64;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.DisplayString:
                    return type.DisplayString;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Integer:
                    return type.Integer;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.IpAddress:
                    return type.IpAddress;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.EndOfMibView:
                    return type.EndOfMibView;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.NoSuchInstance:
                    return type.NoSuchInstance;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.NoSuchObject:
                    // NoSuchObject has no member of its own here and is reported as type.Null.
                    return type.Null;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.Nsap:
                    return type.Nsap;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.ObjectIdentifier:
                    return type.ObjectIdentifer;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.OctetString:
                    return type.OctetString;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.TimeTicks:
                    return type.TimeTicks;
                case global::IXVEVO.Fms.CommunicationLibrary.SnmpOidType.UnsignedInteger:
                    return type.UnsignedInteger;
                // Any kind not listed above is also reported as type.Null.
                default:
                    return type.Null;
            }
        }
    }
}
