/*
 * Factory contract that produces IQueueConnection objects through its single Create method.
 */
namespace IXVEVO.Fms.Common.Core
{
    public interface IQueueConnectionFactory
    {
        IQueueConnection Create();
    }
}
