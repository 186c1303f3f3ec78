using System.Runtime.Serialization;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    /// <summary>
    /// Defines the Client Module Name that will be present inside the notification given from the client.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Enums.ClientModuleName", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public enum EnumsClientModuleName : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Common = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommunicationManager = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommunicationManagerContract = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConfigManager = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Controller = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Downloader = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Executer = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Interpreter = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseManager = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotificationManager = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RegistrationManager = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scheduler = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VersionManager = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClientService = 13,
    }
}
