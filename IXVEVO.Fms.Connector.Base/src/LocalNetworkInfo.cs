/*
 * Reports facts about the local machine: its host name, the addresses DNS resolves for that name,
 * the first IPv4 address among them, and the system web proxy. Each property recomputes its value
 * on every read. The host and address lookups return null or an empty collection on error instead
 * of throwing.
 */
namespace IXVEVO.Fms.Connector.Base
{
    using System;
    using System.Collections.ObjectModel;
    using System.Net;
    using System.Net.Sockets;

    public class LocalNetworkInfo : ILocalNetworkInfo
    {
        public string HostName
        {
            get
            {
                string hostName = null;
                try
                {
                    hostName = Dns.GetHostName();
                }
                catch (SocketException)
                {
                }
                return hostName;
            }
        }

        /// <summary>
        /// Picks the first InterNetwork address in resolver order, or null when there is none, for
        /// example when only IPv6 addresses resolve or the lookup failed.
        /// </summary>
        public IPAddress LocalIPv4Address
        {
            get
            {
                IPAddress returnAddress = null;

                foreach (IPAddress address in LocalIPAddresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        returnAddress = address;
                        break;
                    }
                }
                return returnAddress;
            }
        }

        /// <summary>
        /// Any exception from getting or resolving the host name yields an empty collection.
        /// </summary>
        public Collection<IPAddress> LocalIPAddresses
        {
            get
            {
                var ipaddressList = new Collection<IPAddress>();
                try
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
                    if (hostEntry != null)
                    {
                        if (hostEntry.AddressList != null)
                        {
                            foreach (IPAddress ipaddress in hostEntry.AddressList)
                            {
                                ipaddressList.Add(ipaddress);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return ipaddressList;
                }

                return ipaddressList;
            }
        }

        /// <summary>
        /// Gets the configured or IE defined proxy 
        /// </summary>
        public IWebProxy SystemWebProxy
        {
            get { return WebRequest.GetSystemWebProxy();  }
        }
    }
}
