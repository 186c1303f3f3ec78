/*
 * Declares one creation method per SNMP variable type, each taking the object id and, for
 * value-carrying types, a value; the three exception methods and CreateNull take only the id. Nsap
 * and OctetString accept either bytes or a string.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp {

    public interface ISnmpVariableFactory{

        ISnmpVariable CreateCounter32(string oid, object value);

        ISnmpVariable CreateCounter64(string oid, object value);

        /// <summary>
        /// Matches the SnmpOidType member at which GetTableWalkResult stops a table walk.
        /// </summary>
        ISnmpVariable CreateEndOfMibViewException(string oid);

        ISnmpVariable CreateGauge32(string oid, object value);

        ISnmpVariable CreateInteger(string oid, int value);

        ISnmpVariable CreateIPAddress(string oid, string address);

        /// <summary>
        /// Also matches a walk-ending type; version 1 devices signal the end this way.
        /// </summary>
        ISnmpVariable CreateNoSuchInstanceException(string oid);

        ISnmpVariable CreateNoSuchObjectException(string oid);

        ISnmpVariable CreateNsap(string oid, byte[] value);

        ISnmpVariable CreateNsap(string oid, string value);

        ISnmpVariable CreateNull(string oid);

        ISnmpVariable CreateObjectIdentifier(string oid, string value);

        ISnmpVariable CreateOctetString(string oid, byte[] value);

        ISnmpVariable CreateOctetString(string oid, string value);

        ISnmpVariable CreateOpaque(string oid, string value);

        ISnmpVariable CreateTimeTicks(string oid, object value);

        ISnmpVariable CreateUnsignedInteger(string oid, object value);

    }


}
