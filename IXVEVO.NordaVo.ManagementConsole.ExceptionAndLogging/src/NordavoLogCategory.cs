namespace IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging
{
    /// <summary>
    /// Category of a log entry. The NordaVo client files use all of these names.
    /// </summary>
    public enum NordavoLogCategory
    {
        General,
        Default,
        Unknown,
        Details,
        Debug,
        DEBUG,
        Trace,
        TRACE,
        FlowTrace,
        InfoTrace,
        TraceMessage,
        Enter,
        Entry,
        MethodStart,
        Controller,
        Deploy,
        Info,
        INFO,
        Information,
        Informational,
        InformationalMessage,
        LogAlways,
        QualityOfService,
        Warning,
        Error,
        ERROR,
        ErrorOccurred,
        ErrorTrace,
        Exception,
        EXCEPTION
    }
}
