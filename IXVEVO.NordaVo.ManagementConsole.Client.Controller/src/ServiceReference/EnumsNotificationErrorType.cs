using System.Runtime.Serialization;
namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    /// <summary>
    /// Defines the Notification error type.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Enums.NotificationErrorType", Namespace="http://schemas.datacontract.org/2004/07/IXVEVO.NordaVo.ManagementConsole.Contract")]
    public enum EnumsNotificationErrorType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoError = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmptyUrl = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidUrl = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BackupFailed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstallationFailed = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestoreFailed = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VersionNotFound = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RestoreCompleted = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ChecksumFailed = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TransientError = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InstallationTimeout = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidSignature = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SuspendedError = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpdateLimitCrossed = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FileNotFound = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessDenied = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        JAMCRegisterationFailure = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FileExtractFailed = 17,
    }
}
