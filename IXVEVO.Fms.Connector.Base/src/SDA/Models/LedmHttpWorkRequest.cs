using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// LEDM translation
    /// </summary>
    public class LedmHttpWorkRequest : WorkRequest
    {
        /// <summary>
        /// Set of conversions we want to make
        /// </summary>
        public ICollection<SnmpLedmConversion> ConversionRequest { get; set; }
    }

    /// <summary>
    /// Model to contain data needed for dynamic oid conversion.
    /// </summary>
    public class SnmpLedmConversion
    {
        /// <summary>
        /// Oid to convert to LEDM format
        /// </summary>
        public string Oid { get; set; }

        /// <summary>
        /// HTTP endpoint to request data from on the printer.
        /// </summary>
        public string DynPath { get; set; }

        /// <summary>
        /// Array of LEDM objects that corresponds to the requested oid to store.
        /// </summary>
        /// <example>
        /// "{USR_CONFIG:{Authentications: [{AuthType}, {GuestLogin}]}} {USR_CONFIG:{Authentications.AuthType.Enum}},{Guest,Username_PIN,Account,User_Password,Active_Directory,UserName
        /// _Password,LDAP,ENABLE_PERSONALIZATION}"
        /// </example>
        public ICollection<string> RequestedObject { get; set; }
    }
}
