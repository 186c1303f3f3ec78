using System.Runtime.Serialization;

namespace IXVEVO.NordaVo.ManagementConsole.Client.CommunicationManagerContract.DataContract
{
    /// <summary>
    /// With no Name given, each contract and member goes on the wire under its class or property
    /// name. The tray and the service must rename together.
    /// </summary>
    [DataContract]
    public class BalloonNotificationDataContract
    {
        [DataMember] public string Message { get; set; }
        [DataMember] public BalloonDataContractNotificationType NotificationType { get; set; }
        [DataMember] public bool GeneralpanelVisibleTrueFalse { get; set; }
        [DataMember] public bool HideCloseButton { get; set; }
    }

    [DataContract]
    public class BalloonNotificationDataContractForCommandInterpreter
    {
        [DataMember] public string Message { get; set; }
        [DataMember] public string CommandGuid { get; set; }
        [DataMember] public CommandInterpreterContractBalloonPayloadNotificationType NotificationType { get; set; }
    }

    /// <summary>
    /// The tray's registration form: the management console key ("key|customerId") and the JAM connector's details.
    /// </summary>
    [DataContract]
    public class JAMRegistrationDetailDataContract
    {
        [DataMember] public string DCRegistrationkey { get; set; }
        [DataMember] public string JamRegistrationkey { get; set; }
        [DataMember] public string JamFirstName { get; set; }
        [DataMember] public string JamLastName { get; set; }
        [DataMember] public string JamEmail { get; set; }
        [DataMember] public string JamPhone { get; set; }
        [DataMember] public string JamNotes { get; set; }
        [DataMember] public string JamStatus { get; set; }
        [DataMember] public string JamVersion { get; set; }
    }

    /// <summary>
    /// The user's answer to an OK/Cancel balloon; StringValue is the command's guid.
    /// </summary>
    [DataContract]
    public class OkayCancelBalloonNotificationResponseDataContract
    {
        [DataMember] public bool IsOkaySelected { get; set; }
        [DataMember] public string StringValue { get; set; }
    }
}
