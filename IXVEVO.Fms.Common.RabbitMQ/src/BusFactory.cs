/*
 * Builds an EasyNetQ bus from the RabbitMQ connection settings read from configuration, and
 * registers a RabbitMQLogger so the bus's log output goes to the tracer.
 */
using System.Diagnostics.CodeAnalysis;
using EasyNetQ;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    [ExcludeFromCodeCoverage]
    public class BusFactory : IBusFactory
    {
        public IBus Create()
        {
            var logger = new RabbitMQLogger();
            var connInfo = new RabbitMQConnectionInfo();
            return RabbitHutch.CreateBus(connInfo.Configuration,
                x => { x.Register<IEasyNetQLogger>(_ => logger); });
        }
    }
}
