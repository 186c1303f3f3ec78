// Stand-in for the NetToolWorks SNMP library: the names under which the older callers (019's root-namespace
// generation, used by the Proxy line) reach the PDU kinds and the typed variables.
namespace NetToolWorks.Snmp
{
    public static class SnmpPduType
    {
        public const PduType GetResponse = PduType.Response;
    }

    public static class SnmpPduTypes
    {
        public const PduType V2Response = PduType.Response;
        public const PduType V2ReportRequest = PduType.Report;
    }

    public static class SnmpVariableTypeCracker
    {
        /// <summary>The variable as its derived type, or null when it is of another type.</summary>
        public static T GetDerivedInstance<T>(SnmpVariable variable) where T : SnmpVariable
        {
            return variable as T;
        }
    }
}
