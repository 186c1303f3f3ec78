using System.Runtime.Serialization;
using IXVEVO.NordaVo.ManagementConsole.Client.Common;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract
{
    /// <summary>
    /// A command library script for the executer to run (the pipe form of ExternalCommandExecuterPayLoad).
    /// </summary>
    [DataContract]
    public class ExternalCommandExecuterDataContract
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string CommandGuid { get; set; }

        [DataMember]
        public string Parameters { get; set; }

        [DataMember]
        public CommandInvokeType CommandInvokeType { get; set; }
    }
}
