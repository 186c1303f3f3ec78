namespace IXVEVO.Fms.Connector.Monitor.Web
{
    using System;
	using System.ServiceProcess;

	/// <summary>
    /// Wrapper class around calls to ServiceController methods.
    /// </summary>
    public class ServiceControllerWrapper : IServiceControllerWrapper, IDisposable
    {
        /// <summary>
        /// Service controller instance holder.
        /// </summary>
        private ServiceController controller;

        /// <summary>
        /// Initializes a new instance of the ServiceControllerWrapper class.
        /// </summary>
        public ServiceControllerWrapper()
        {
            // This object will be deactivated and disposed of by the container when instances are done with their lifespan.
            this.controller = new ServiceController("IXVEVO JetAdvantage Management Connector");
        }

        /// <summary>
        /// Restarts the connector service.
        /// </summary>
        public void RestartService()
        {
            // A service that is stopping or stopped skips Stop; every other state is asked to
            // stop before the wait for Stopped. The cached status is refreshed first.
            this.controller.Refresh();
            if (!this.controller.Status.Equals(ServiceControllerStatus.Stopped)
                && !this.controller.Status.Equals(ServiceControllerStatus.StopPending))
            {
                this.controller.Stop();
            }

            // WaitForStatus has no timeout, so the call blocks until the service reports Stopped.
            this.controller.WaitForStatus(ServiceControllerStatus.Stopped);
            this.controller.Start();
        }

        /// <summary>
        /// Releases used resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of used resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the method has been called directly or indirectly.</param>
        private void Dispose(bool disposing)
        {
            if (!disposing || this.controller == null)
            {
                return;
            }
            // The controller is cleared so that repeated Dispose calls do nothing, and any later
            // use of the wrapper fails.
            this.controller.Dispose();
            this.controller = null;
        }
    }
}
