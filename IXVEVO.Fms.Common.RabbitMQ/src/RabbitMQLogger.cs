/*
 * Adapts EasyNetQ's logger interface to the shared tracer. Each format call is expanded with
 * string.Format in the current culture and sent to the matching debug, info or error channel.
 * Exceptions go to the error channel with a fixed prefix. One static tracer serves every instance.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using EasyNetQ;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    [ExcludeFromCodeCoverage]
    public class RabbitMQLogger : IEasyNetQLogger
    {
        private static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(RabbitMQLogger));

        public void DebugWrite(string format, params object[] args)
        {
            tracer.DebugMsg(string.Format(CultureInfo.CurrentCulture, format, args));
        }

        public void ErrorWrite(System.Exception exception)
        {
            tracer.ErrorMsg(@"EasyNetQ Exception: ", exception);
        }

        public void ErrorWrite(string format, params object[] args)
        {
            tracer.ErrorMsg(string.Format(CultureInfo.CurrentCulture, format, args));
        }

        public void InfoWrite(string format, params object[] args)
        {
            tracer.InfoMsg(string.Format(CultureInfo.CurrentCulture, format, args));
        }
    }
}
