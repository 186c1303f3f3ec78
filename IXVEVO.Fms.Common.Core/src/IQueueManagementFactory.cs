/*
 * Creates an IQueueManagement instance whose only parameter is an integer port.
 */
namespace IXVEVO.Fms.Common.Core
{
    public interface IQueueManagementFactory
    {
        IQueueManagement Create(int port);
    }
}
