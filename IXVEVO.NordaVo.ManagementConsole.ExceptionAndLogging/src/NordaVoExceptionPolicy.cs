namespace IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging
{
    /// <summary>
    /// How a handled exception is treated after it is logged: the rethrowing policies
    /// (ReThrow, Throw, NotifyRethrow, LOG_AND_RETHROW) throw it on to the caller, the others
    /// only log it.
    /// </summary>
    public enum NordaVoExceptionPolicy
    {
        DefaultPolicy,
        GeneralPolicy,
        NordaVoMcServiceExceptionPolicy,
        UserProcessExceptionPolicy,
        TopLayerExceptionPolicy,
        UIPolicy,
        UICatchPolicy,
        ConnectorClientPolicy,
        DownloadManager,
        Reject,
        LogAndSuppress,
        LogAndContinuePolicy,
        LogNeverRethrow,
        DoNotThrow,
        Notifying,
        NotifyOnly,
        ReThrow,
        Throw,
        NotifyRethrow,
        LOG_AND_RETHROW
    }
}
