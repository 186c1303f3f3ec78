// Built only in the root-namespace generation (IXVEVO.Fms.CommunicationLibrary.Proxy): the root files shared with the
// Snmp/ generation name its namespace, which this generation leaves empty so that they bind to the root types.
namespace IXVEVO.Fms.CommunicationLibrary.Snmp
{
}
