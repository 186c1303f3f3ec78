namespace IXVEVO.Fms.Connector.Ext.Snmp
{
    using System;
    using System.Globalization;

    using IXVEVO.Fms.CommunicationLibrary.Snmp;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Retrieves device info/status values from response data.
    /// </summary>
    public static class VariableBindingConverter
    {
        /// <summary>
        /// Converts the Snmp Get Response to a Variable Binding Proxy DataContract
        /// </summary>
        /// <param name="getResponse">Snmp get response the OID types and values</param>
        /// <returns>Variable Binding Proxy DataContract</returns>
        public static VariableBinding ConvertToVariableBinding(SnmpGetResponse getResponse)
        {
            // The response, its variable and its OID type must all be non-null before any
            // conversion.
            Guard.ArgumentNotNull(getResponse, nameof(getResponse));
            Guard.ArgumentNotNull(getResponse.SnmpVariable, "getResponse.SnmpVariable");
            Guard.ArgumentNotNull(getResponse.ObjectIdentifierType, "getResponse.ObjectIdentifierType");

            var vb = new VariableBinding
            {
                oid = getResponse.SnmpVariable.ObjectIdentifier,
                type = ConvertToVariableBindingType(getResponse.ObjectIdentifierType)
            };
            // Exception types carry no value, so only oid and type are filled and value is left
            // unset.
            if ((getResponse.ObjectIdentifierType == SnmpOidType.NoSuchObjectException)
            || (getResponse.ObjectIdentifierType == SnmpOidType.NoSuchInstanceException)
            || (getResponse.ObjectIdentifierType == SnmpOidType.EndOfMibViewException))
            {
                return vb;
            }

            var variable = getResponse.SnmpVariable;
            // Each cast assumes the variable's runtime type matches the reported OID type; a
            // mismatch throws InvalidCastException. Numbers use the invariant culture, so a
            // Counter64 of 18446744073709551615 prints without group separators.
            switch (getResponse.ObjectIdentifierType)
            {
                case SnmpOidType.Gauge32:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.Counter64:
                    vb.value = ((ulong)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.Integer:
                    vb.value = ((int)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.OctetString:
                    // An octet string may arrive either as raw bytes or already as text. Raw bytes
                    // are decoded as UTF-8.
                    vb.value = variable.Value is byte[] text ? System.Text.Encoding.UTF8.GetString(text) : (string)variable.Value;
                    break;
                case SnmpOidType.Opaque:
                    vb.value = (string)variable.Value;
                    break;
                case SnmpOidType.Counter32:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.TimeTicks:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.ObjectIdentifier:
                    vb.value = (string)variable.Value;
                    break;
                case SnmpOidType.IPAddress:
                    vb.value = (string)variable.Value;
                    break;
                // Null and any type not listed above leave the value null.
                default:
                    vb.value = null;
                    break;
            }

            return vb;
        }

        /// <summary>
        /// Converts the Snmp Object Identifier Type to a Variable Binding Type
        /// </summary>
        /// <param name="oidType">The Snmp Object Identifier Type</param>
        /// <returns>The Variable Binding Type</returns>
        private static type ConvertToVariableBindingType(SnmpOidType oidType)
        {
            // Maps each SNMP OID type one-to-one onto the proxy binding type.
            switch (oidType)
            {
                case SnmpOidType.Gauge32:
                    return type.Gauge32;
                case SnmpOidType.Counter64:
                    return type.Counter64;
                case SnmpOidType.Null:
                    return type.Null;
                case SnmpOidType.Integer:
                    return type.Integer;
                case SnmpOidType.IPAddress:
                    return type.IpAddress;
                case SnmpOidType.NoSuchObjectException:
                    return type.NoSuchObject;
                case SnmpOidType.NoSuchInstanceException:
                    return type.NoSuchInstance;
                case SnmpOidType.ObjectIdentifier:
                    return type.ObjectIdentifier;
                case SnmpOidType.EndOfMibViewException:
                    return type.EndOfMibView;
                case SnmpOidType.OctetString:
                    return type.OctetString;
                case SnmpOidType.Opaque:
                    return type.Opaque;
                case SnmpOidType.Counter32:
                    return type.Counter32;
                case SnmpOidType.TimeTicks:
                    return type.TimeTicks;
                default:
                    // An unlisted type is reported as EndOfMibView. Its value is still null,
                    // because the early return in ConvertToVariableBinding tests the original
                    // type, not the mapped one.
                    return type.EndOfMibView;
            }
        }
    }
}
