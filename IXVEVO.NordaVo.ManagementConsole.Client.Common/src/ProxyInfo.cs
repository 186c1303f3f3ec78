/*
 * Holds proxy settings: whether the default proxy is used, an explicit address and port, and
 * optional credentials.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.Common
{
    public class ProxyInfo
    {
        /// <summary>
        /// Starts true, so a new instance uses the default proxy until told otherwise.
        /// </summary>
        private bool useDefault = true;
        private bool useProxyCred;

        public bool UseDefault
        {
            get { return useDefault; }
            set { useDefault = value; }
        }

        public string ProxyAddress { get; set; }

        public string ProxyPort { get; set; }

        public bool UseProxyCred
        {
            get { return useProxyCred; }
            set { useProxyCred = value; }
        }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
