using System;

namespace IXVEVO.Fms.Common.Diagnostic
{
    /// <summary>
    /// Creates tracers. A tracer writes to the log4net logger named after its type, or to the
    /// logger name given (audit and performance logs have their own loggers).
    /// </summary>
    public static class InstrumentationFactory
    {
        public static ITracer CreateTracer(Type type)
        {
            return new Tracer(type.FullName);
        }

        public static ITracer CreateTracer(string loggerName, Type type)
        {
            return new Tracer(loggerName ?? type.FullName);
        }

        public static FileTracer CreateFileTracer(Type type)
        {
            return new FileTracer(type.FullName);
        }
    }
}
