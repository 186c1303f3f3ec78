namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// One SNMP variable: its identifier, its type and its value.
    /// </summary>
    public interface ISnmpVariable
    {
        /// <summary>
        /// Gets or sets the snmp object id.
        /// </summary>
        /// <value>The snmp object id.</value>
        string ObjectIdentifier { get; set; }

        /// <summary>
        /// Gets the snmp type.
        /// </summary>
        /// <value>The snmp type.</value>
        SnmpOidType SnmpOidType { get; }

        /// <summary>
        /// Gets or sets the snmp value.
        /// </summary>
        /// <value>The snm p value.</value>
        object Value { get; set; }

    }
}
