/*
 * Lets callers get an IBus without knowing how it is built.
 */
using EasyNetQ;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    public interface IBusFactory
    {
        IBus Create();
    }
}
