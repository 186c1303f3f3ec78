/*
 * Numbers the SNMP error statuses alphabetically from 0 to 18, not by the protocol's own codes
 * (where noError is 0), so map them by name rather than casting.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public enum SnmpErrorStatus
    {
        AuthorizationError = 0,
        BadValue = 1,
        CommitFailed = 2,
        GeneralError = 3,
        InconsistentName = 4,
        InconsistentValue = 5,
        NoAccess = 6,
        NoCreation = 7,
        NoError = 8,
        NoSuchName = 9,
        NotWritable = 10,
        ReadOnly = 11,
        ResourceUnavailable = 12,
        TooBig = 13,
        UndoFailed = 14,
        WrongEncoding = 15,
        WrongLength = 16,
        WrongType = 17,
        WrongValue = 18,
    }
}
