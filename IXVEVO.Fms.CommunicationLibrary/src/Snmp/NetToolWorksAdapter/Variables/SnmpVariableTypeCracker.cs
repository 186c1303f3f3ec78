using System;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter.Variables
{
    /// <summary>
    /// Gives a library variable as its derived class, after its type tag has been checked.
    /// </summary>
    internal static class SnmpVariableTypeCracker
    {
        /// <summary>
        /// Throws ArgumentException when the variable is not of the requested class.
        /// </summary>
        public static T GetDerivedInstance<T>(this SnmpVariable snmpVariable) where T : SnmpVariable
        {
            var derived = snmpVariable as T;
            if (derived == null)
            {
                throw new ArgumentException("Invalid SNMP variable type", "snmpVariable");
            }
            return derived;
        }
    }
}
