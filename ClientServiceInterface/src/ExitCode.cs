using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

namespace IXVEVO.NordaVo.ManagementConsole.ClientServiceInterface
{
    /// <summary>
    /// Exit Code being returned.
    /// </summary>
    public enum ExitCode
    {
        /// <summary>
        /// Represents operation has completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Represents operation encountered some error.
        /// </summary>
        Error = 100
    }
}
