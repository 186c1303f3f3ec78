namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    using System.Collections.Generic;
    using NtwSnmpErrorStatus = NetToolWorks.Snmp.SnmpErrorStatus;

    /// <summary>
    /// Represents the SNMP NetToolWorks adapter-specific implementation of an <c>ISnmpError</c>.
    /// </summary>
    public class NtwError : ISnmpError
    {
        /// <summary>
        /// A cached mapping of error status enumerated constants specific to this Snmp library.
        /// </summary>
        /// <value>Its value is never <c>null</c>.</value>
        internal static Dictionary<SnmpErrorStatus, NtwSnmpErrorStatus> ErrorStatusToNtwErrorStatus =
            new Dictionary<SnmpErrorStatus, NtwSnmpErrorStatus>
            {
                { SnmpErrorStatus.AuthorizationError, NtwSnmpErrorStatus.AuthorizationError },
                { SnmpErrorStatus.BadValue, NtwSnmpErrorStatus.BadValue },
                { SnmpErrorStatus.CommitFailed, NtwSnmpErrorStatus.CommitFailed },
                { SnmpErrorStatus.GeneralError, NtwSnmpErrorStatus.GeneralError },
                { SnmpErrorStatus.InconsistentName, NtwSnmpErrorStatus.InconsistentName },
                { SnmpErrorStatus.InconsistentValue, NtwSnmpErrorStatus.InconsistentValue },
                { SnmpErrorStatus.NoAccess, NtwSnmpErrorStatus.NoAccess },
                { SnmpErrorStatus.NoCreation, NtwSnmpErrorStatus.NoCreation },
                { SnmpErrorStatus.NoError, NtwSnmpErrorStatus.NoError },
                { SnmpErrorStatus.NoSuchName, NtwSnmpErrorStatus.NoSuchName },
                { SnmpErrorStatus.NotWritable, NtwSnmpErrorStatus.NotWritable },
                { SnmpErrorStatus.ReadOnly, NtwSnmpErrorStatus.ReadOnly },
                { SnmpErrorStatus.ResourceUnavailable, NtwSnmpErrorStatus.ResourceUnavailable },
                { SnmpErrorStatus.TooBig, NtwSnmpErrorStatus.TooBig },
                { SnmpErrorStatus.UndoFailed, NtwSnmpErrorStatus.UndoFailed },
                { SnmpErrorStatus.WrongEncoding, NtwSnmpErrorStatus.WrongEncoding },
                { SnmpErrorStatus.WrongLength, NtwSnmpErrorStatus.WrongLength },
                { SnmpErrorStatus.WrongType, NtwSnmpErrorStatus.WrongType },
                { SnmpErrorStatus.WrongValue, NtwSnmpErrorStatus.WrongValue }
            };

        /// <summary>
        /// A cached mapping of library-specific error status enumerated constants from those of the NetToolWorks library.
        /// </summary>
        /// <value>Its value is never <c>null</c>.</value>
        internal static Dictionary<NtwSnmpErrorStatus, SnmpErrorStatus> NtwErrorStatusToErrorStatus =
            new Dictionary<NtwSnmpErrorStatus, SnmpErrorStatus>
            {
                { NtwSnmpErrorStatus.AuthorizationError, SnmpErrorStatus.AuthorizationError },
                { NtwSnmpErrorStatus.BadValue, SnmpErrorStatus.BadValue },
                { NtwSnmpErrorStatus.CommitFailed, SnmpErrorStatus.CommitFailed },
                { NtwSnmpErrorStatus.GeneralError, SnmpErrorStatus.GeneralError },
                { NtwSnmpErrorStatus.InconsistentName, SnmpErrorStatus.InconsistentName },
                { NtwSnmpErrorStatus.InconsistentValue, SnmpErrorStatus.InconsistentValue },
                { NtwSnmpErrorStatus.NoAccess, SnmpErrorStatus.NoAccess },
                { NtwSnmpErrorStatus.NoCreation, SnmpErrorStatus.NoCreation },
                { NtwSnmpErrorStatus.NoError, SnmpErrorStatus.NoError },
                { NtwSnmpErrorStatus.NoSuchName, SnmpErrorStatus.NoSuchName },
                { NtwSnmpErrorStatus.NotWritable, SnmpErrorStatus.NotWritable },
                { NtwSnmpErrorStatus.ReadOnly, SnmpErrorStatus.ReadOnly },
                { NtwSnmpErrorStatus.ResourceUnavailable, SnmpErrorStatus.ResourceUnavailable },
                { NtwSnmpErrorStatus.TooBig, SnmpErrorStatus.TooBig },
                { NtwSnmpErrorStatus.UndoFailed, SnmpErrorStatus.UndoFailed },
                { NtwSnmpErrorStatus.WrongEncoding, SnmpErrorStatus.WrongEncoding },
                { NtwSnmpErrorStatus.WrongLength, SnmpErrorStatus.WrongLength },
                { NtwSnmpErrorStatus.WrongType, SnmpErrorStatus.WrongType },
                { NtwSnmpErrorStatus.WrongValue, SnmpErrorStatus.WrongValue }
            };

        /// <summary>
        /// Gets the zero-based index of the variable associated with the error.
        /// </summary>
        /// <value>The zero-based index of the variable in question.</value>
        public int Index { get; set; }

        /// <summary>
        /// Gets the error status.
        /// </summary>
        /// <value>The error status.</value>
        public SnmpErrorStatus Status { get; set; }
    }
}
