using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract
{
    /// <summary>
    /// The endpoint of a local pipe (net.pipe://localhost/name) for the contract T, for its host and its callers alike:
    /// the .config's MCNamedPipeBinding (or the named-pipe binding the caller gives) on Windows; under Mono, whose WCF has no named pipes, loopback net.tcp with no
    /// security on the port the program's appSettings give the pipe name ("PipePort.name"; a tray's Client+user+session
    /// takes the key of the longest name it starts with, "PipePort.Client").
    /// </summary>
    public static class LocalPipe
    {
        public static ServiceEndpoint Endpoint<T>(string address, NetNamedPipeBinding windowsBinding = null)
        {
            var contract = ContractDescription.GetContract(typeof(T));
            if (Type.GetType("Mono.Runtime") == null)
            {
                return new ServiceEndpoint(contract, windowsBinding ?? new NetNamedPipeBinding("MCNamedPipeBinding"), new EndpointAddress(address));
            }

            string name = new Uri(address).AbsolutePath.Trim('/');
            string key = ConfigurationManager.AppSettings.AllKeys.Where(k => k.StartsWith("PipePort.") && name.StartsWith(k.Substring(9))).OrderBy(k => k.Length).Last();
            return new ServiceEndpoint(contract, new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://127.0.0.1:" + ConfigurationManager.AppSettings[key] + "/" + name));
        }
    }
}
