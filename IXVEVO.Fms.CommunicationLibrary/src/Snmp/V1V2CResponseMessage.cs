namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// A response message.
    /// </summary>
    public abstract class V1V2CResponseMessage : V1V2CMessage
    {
    }

    /// <summary>
    /// These version bases add no members; they only tell v1 and v2c responses apart by type.
    /// </summary>
    public abstract class V1ResponseMessage : V1V2CResponseMessage
    {
    }

    public abstract class V2CResponseMessage : V1V2CResponseMessage
    {
    }
}
