namespace IXVEVO.Fms.Connector.Monitor.Web
{
    public interface IServiceControllerWrapper
    {
        /// <summary>
        /// Takes no name, so the implementation fixes which service restarts.
        /// </summary>
        void RestartService();
    }
}
