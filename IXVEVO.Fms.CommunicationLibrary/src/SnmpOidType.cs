/*
 * Lists the value types a caller can name for an OID, plus alias spellings for several of them.
 */
namespace IXVEVO.Fms.CommunicationLibrary {
    /// <summary>
    /// Mirrors the variable types handled by NtwSnmpTypeConverter, including the v2 exception
    /// values.
    /// </summary>
    public enum SnmpOidType {
            Counter32,
            Counter64,
            EndOfMibViewException,
            Gauge32,
            IPAddress,
            Integer,
            Nsap,
            NoSuchInstanceException,
            NoSuchObjectException,
            Null,
            ObjectIdentifier,
            OctetString,
            Opaque,
            TimeTicks,
            UnsignedInteger,
            /// <summary>
            /// Each alias takes the value of the member it names, so both spellings compare equal.
            /// </summary>
            EndOfMibView = EndOfMibViewException,
            IpAddress = IPAddress,
            NoSuchInstance = NoSuchInstanceException,
            NoSuchObject = NoSuchObjectException,
            Oid = ObjectIdentifier,
            /// <summary>
            /// DisplayString sits at 100, clear of the implicit values 0 to 14 above.
            /// </summary>
            DisplayString = 100
        }
}
