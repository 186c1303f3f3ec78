namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    /// <summary>
    /// A request message, which can be sent to get its response.
    /// </summary>
    public abstract class V1V2CRequestMessage : V1V2CMessage
    {
        public abstract V1V2CResponseMessage Execute();
    }

    public abstract class V1RequestMessage : V1V2CRequestMessage
    {
    }

    public abstract class V2CRequestMessage : V1V2CRequestMessage
    {
    }
}
