using System.Runtime.Serialization;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract
{
    /// <summary>
    /// Balloon type sent to the tray over the pipe; the translator maps the bus payload's type to it.
    /// </summary>
    [DataContract]
    public enum BalloonDataContractNotificationType
    {
        [EnumMember]
        Information = 0,

        [EnumMember]
        Warning = 1,

        [EnumMember]
        Error = 2
    }

    /// <summary>
    /// Balloon type of a command interpreter message sent to the tray.
    /// </summary>
    [DataContract]
    public enum CommandInterpreterContractBalloonPayloadNotificationType
    {
        [EnumMember]
        Information = 0,

        [EnumMember]
        Warning = 1,

        [EnumMember]
        Error = 2
    }
}
