namespace IXVEVO.Fms.Proxy.Service
{
    using IXVEVO.Fms.Proxy.Common;

    // This class allows us to start and stop the CloudProxyService directly with calls to
    // the wrapper's MyStart() and MyStop() methods. Normally we can't even get a service
    // object because CloudProxyService's OnStart() and OnStop are protected.
    public class ServiceWrapper : CloudProxyService
    {
        /// <summary>
        /// Uses the same ConfigFile.Instance as the service path in Program.
        /// </summary>
        public ServiceWrapper() : base(ConfigFile.Instance) { }

        public void MyStart(string[] args)
        {
            this.OnStart(args);
        }

        /// <summary>
        /// OnStop uses the state that MyStart creates, so call MyStart before MyStop.
        /// </summary>
        public void MyStop()
        {
            this.OnStop();
        }
    }
}
