/*
 * Holds writable defaults for request timeout, retry count and ping timeout.
 */
namespace IXVEVO.Fms.CommunicationLibrary
{
    internal interface ISettings
    {
        int DefaultTimeoutMilliseconds { get; set; }
        int DefaultNumberRetries { get; set; }
        int DefaultPingTimeoutMilliseconds { get; set; }
    }
}
