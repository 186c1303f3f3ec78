namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A real-time device event that a connector turns into work (IRealTimeEventUtility.BuildWork).
    /// </summary>
    public class Event
    {
    }
}
