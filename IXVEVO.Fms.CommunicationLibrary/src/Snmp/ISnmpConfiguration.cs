/*
 * Supplies read-only defaults for SNMP timeouts, retry counts and ping timeouts.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
    public interface ISnmpConfiguration {
        int DefaultTimeoutMilliseconds { get; }
        int DefaultNumberRetries { get; }
        int DefaultPingTimeoutMilliseconds { get; }
    }
}
