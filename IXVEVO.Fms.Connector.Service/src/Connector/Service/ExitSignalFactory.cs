/*
 * Picks the exit signal source: Unix signals on Unix, and console and process-exit events
 * otherwise.
 */
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Service
{
    public static class ExitSignalFactory
    {
        public static IExitSignal Create()
        {
            return OSPlatform.IsUnix() ? (IExitSignal)
                new UnixExitSignal() :
                new WindowsExitSignal();
        }
    }
}
