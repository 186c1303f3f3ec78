using IXVEVO.Fms.Connector.Service;

namespace IXVEVO.Fms.Proxy.Service
{
    /// <summary>
    /// subclasses the CloudProxyService adding two functions
    /// to start and stop the service as a console application
    /// </summary>
    public class ServiceWrapper : CloudProxyService
    {
        /// <summary>
        /// make the OnStart callable from console.
        /// </summary>
        public void ConsoleStart(string[] args)
        {
            // OnStart and OnStop are protected in ServiceBase. These wrappers let Main drive the
            // service without the service control manager.
            OnStart(args);
        }

        /// <summary>
        /// make the OnStop callable from console
        /// </summary>
        public void ConsoleStop()
        {
            OnStop();
        }
    }
}
