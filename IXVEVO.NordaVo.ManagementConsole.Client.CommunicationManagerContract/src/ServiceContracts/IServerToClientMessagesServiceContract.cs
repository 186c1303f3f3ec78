using System.ServiceModel;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.ServiceContracts
{
    /// <summary>
    /// What a tray hosts on net.pipe://localhost/Client{user}{session}.
    /// </summary>
    [ServiceContract]
    public interface IServerToClientMessagesServiceContract
    {
        /// <summary>
        /// The status and result of a command the tray started.
        /// </summary>
        [OperationContract]
        void NotifyCommandExecutionStatusToTray(int errorCode, string commandName, CommandInvokeType commandInvokeType, string commandResultXML);
    }
}
