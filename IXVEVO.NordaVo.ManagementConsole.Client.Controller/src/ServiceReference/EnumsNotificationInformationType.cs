using System.Runtime.Serialization;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Enums.NotificationInformationType", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public enum EnumsNotificationInformationType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoInformation = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatesNotRequired = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdatesAvailable = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateLimitCrossed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VersionNotFound = 4,
    }
}
