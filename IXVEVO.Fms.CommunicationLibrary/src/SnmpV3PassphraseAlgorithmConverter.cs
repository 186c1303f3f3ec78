/*
 * Translates this library's SNMPv3 authentication and privacy algorithm choices into the matching
 * NetToolWorks.Snmp enum values, with one static switch for each kind. The two methods share no
 * state, so they can be called in any order.
 */
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using NetToolWorks.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary
{
    /// <summary>
    /// Maps this library's SNMPv3 algorithm choices onto the library's enums.
    /// </summary>
    internal static class SnmpV3PassphraseAlgorithmConverter
    {
        /// <summary>
        /// The result is always SHA or MD5, because the switch assigns only these two values, and
        /// an input outside the enum returns a value instead of throwing.
        /// </summary>
        public static SnmpAuthenticationAlgorithm ToNtwSnmpAuthenticationAlgorithm(SnmpV3AuthenticationAlgorithm snmpV3AuthenticationAlgorithm)
        {
            SnmpAuthenticationAlgorithm ntwSnmpAuthenticationAlgorithm;

            switch (snmpV3AuthenticationAlgorithm)
            {
                case SnmpV3AuthenticationAlgorithm.SHA:
                    ntwSnmpAuthenticationAlgorithm = SnmpAuthenticationAlgorithm.SHA;
                    break;

                // Any value other than SHA, including undefined enum values, becomes MD5.
                default:
                    ntwSnmpAuthenticationAlgorithm = SnmpAuthenticationAlgorithm.MD5;
                    break;
            }

            return ntwSnmpAuthenticationAlgorithm;
        }

        /// <summary>
        /// Five inputs map to the member of the same name, so the result is always one of six
        /// privacy values. For example, AES192 returns SnmpPrivacyAlgorithm.AES192 and TripleDES
        /// returns TripleDES.
        /// </summary>
        public static SnmpPrivacyAlgorithm ToNtwSnmpPrivacyAlgorithm(SnmpV3PrivacyAlgorithm snmpV3PrivacyAlgorithm)
        {
            SnmpPrivacyAlgorithm ntwSnmpPrivacyAlgorithm;

            // Every branch assigns the local exactly once before the break, so it is always set by
            // the time it is returned.
            switch (snmpV3PrivacyAlgorithm)
            {
                case SnmpV3PrivacyAlgorithm.DES:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.DES;
                    break;

                case SnmpV3PrivacyAlgorithm.TripleDES:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.TripleDES;
                    break;

                case SnmpV3PrivacyAlgorithm.AES:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.AES;
                    break;

                case SnmpV3PrivacyAlgorithm.AES128:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.AES128;
                    break;

                case SnmpV3PrivacyAlgorithm.AES192:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.AES192;
                    break;

                // Any value not listed above becomes AES256, including undefined enum values.
                default:
                    ntwSnmpPrivacyAlgorithm = SnmpPrivacyAlgorithm.AES256;
                    break;
            }

            return ntwSnmpPrivacyAlgorithm;
        }
    }
}
