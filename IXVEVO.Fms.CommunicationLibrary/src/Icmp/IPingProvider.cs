/*
 * Creates a new IPing for each caller to use and dispose.
 */
namespace IXVEVO.Fms.CommunicationLibrary.Icmp
{
    internal interface IPingProvider
    {
        IPing CreatePing();
    }
}
