/*
 * Declares conversion of one NetToolWorks SnmpVariable into the project's NtwSnmpVariable wrapper.
 */
using IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables;
using NtwSnmpVariable = IXVEVO.Fms.CommunicationLibrary.NtwSnmpVariables.NtwSnmpVariable;

namespace IXVEVO.Fms.CommunicationLibrary {

    internal interface INtwSnmpTypeConverter {
        NtwSnmpVariable ConvertTo(NetToolWorks.Snmp.SnmpVariable snmpVariable);
    }
}
