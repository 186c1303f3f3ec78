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
            Guard.ArgumentNotNull(getResponse, nameof(getResponse));
            Guard.ArgumentNotNull(getResponse.SnmpVariable, "getResponse.SnmpVariable");
            Guard.ArgumentNotNull(getResponse.ObjectIdentifierType, "getResponse.ObjectIdentifierType");

            var vb = new VariableBinding
            {
                oid = getResponse.SnmpVariable.ObjectIdentifier,
                type = ConvertToVariableBindingType(getResponse.ObjectIdentifierType)
            };
            if ((getResponse.ObjectIdentifierType == SnmpOidType.NoSuchObject)
            || (getResponse.ObjectIdentifierType == SnmpOidType.NoSuchInstance)
            || (getResponse.ObjectIdentifierType == SnmpOidType.NoMoreOids))
            {
                return vb;
            }

            var variable = getResponse.SnmpVariable;
            switch (getResponse.ObjectIdentifierType)
            {
                case SnmpOidType.Gauge:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.Counter64:
                    vb.value = ((ulong)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.Integer:
                    vb.value = ((int)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.String:
                    vb.value = (string)variable.Value;
                    break;
                case SnmpOidType.Opaque:
                    var data = (byte[])variable.Value;
                    vb.value = data != null ? Convert.ToBase64String(data) : null;
                    break;
                case SnmpOidType.Counter:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.TimeTicks:
                    vb.value = ((uint)variable.Value).ToString(CultureInfo.InvariantCulture);
                    break;
                case SnmpOidType.ObjectIdentifier:
                    data = (byte[])variable.Value;
                    vb.value = data != null ? Convert.ToBase64String(data) : null;
                    break;
                case SnmpOidType.IpAddress:
                    vb.value = (string)variable.Value;
                    break;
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
            switch (oidType)
            {
                case SnmpOidType.Gauge:
                    return type.Gauge;
                case SnmpOidType.Counter64:
                    return type.Counter64;
                case SnmpOidType.Null:
                    return type.Null;
                case SnmpOidType.Integer:
                    return type.Integer;
                case SnmpOidType.IpAddress:
                    return type.IpAddress;
                case SnmpOidType.NoSuchObject:
                    return type.NoSuchObject;
                case SnmpOidType.NoSuchInstance:
                    return type.NoSuchInstance;
                case SnmpOidType.ObjectIdentifier:
                    return type.OID;
                case SnmpOidType.NoMoreOids:
                    return type.NoMoreOids;
                case SnmpOidType.String:
                    return type.String;
                case SnmpOidType.Opaque:
                    return type.Opaque;
                case SnmpOidType.Counter:
                    return type.Counter;
                case SnmpOidType.TimeTicks:
                    return type.TimeTicks;
                default:
                    return type.NoMoreOids;
            }
        }
    }
}
