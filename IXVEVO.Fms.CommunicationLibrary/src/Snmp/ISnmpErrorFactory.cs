namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// Builds an error from its index and status.
    /// </summary>
    public interface ISnmpErrorFactory
    {
        /// <summary>
        /// Creates the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="status">The status.</param>
        /// <returns>A error.</returns>
        ISnmpError Create(int index, SnmpErrorStatus status);
    }
}
