using System.Runtime.Serialization;
namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Enums.NotificationEventType", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public enum EnumsNotificationEventType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Information = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 2,
    }
}
