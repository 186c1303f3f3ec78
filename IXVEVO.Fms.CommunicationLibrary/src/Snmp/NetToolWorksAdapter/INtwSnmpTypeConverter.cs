/*
 * Converts variables both ways between ISnmpVariable and the NetToolWorks.Snmp SnmpVariable type.
 */
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal interface INtwSnmpTypeConverter
    {
        SnmpVariable ConvertFrom(ISnmpVariable snmpVariable);

        ISnmpVariable ConvertTo(SnmpVariable snmpVariable);
    }
}
