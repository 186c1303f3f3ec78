namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// Error status and position reported by a device.
    /// </summary>
    public interface ISnmpError
    {
        /// <summary>
        /// Gets the status of the SNMP error.
        /// </summary>
        SnmpErrorStatus Status { get; }

        /// <summary>
        /// Gets index of the SNMP error.
        /// </summary>
        int Index { get; }
    }
}
