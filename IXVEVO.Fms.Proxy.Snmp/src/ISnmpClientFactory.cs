/*
 * Declares how an ISnmp client is obtained; SnmpHandler calls Create once per handled request.
 */
namespace IXVEVO.Fms.Proxy.Snmp
{
    public interface ISnmpClientFactory
    {
        ISnmp Create();
    }
}
