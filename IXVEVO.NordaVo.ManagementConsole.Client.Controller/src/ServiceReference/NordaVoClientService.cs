namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    /// <summary>
    /// Defines the service contract for the Mgt Server Web Service
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoClientService")]
    public interface NordaVoClientService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/Heartbeat", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/HeartbeatResponse")]
        HeartbeatResponse Heartbeat(HeartbeatRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/Heartbeat", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/HeartbeatResponse")]
        System.Threading.Tasks.Task<HeartbeatResponse> HeartbeatAsync(HeartbeatRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetTaskConfig", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetTaskConfigResponse")]
        TaskConfig GetTaskConfig(string registrationKey, ClientHostServer clientHostServerInstance, JAMConfigNodeInfo[] jamconfigInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetTaskConfig", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetTaskConfigResponse")]
        System.Threading.Tasks.Task<TaskConfig> GetTaskConfigAsync(string registrationKey, ClientHostServer clientHostServerInstance, JAMConfigNodeInfo[] jamconfigInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/RegisterClient", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/RegisterClientResponse")]
        RegistrationStatus RegisterClient(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/RegisterClient", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/RegisterClientResponse")]
        System.Threading.Tasks.Task<RegistrationStatus> RegisterClientAsync(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/JAMRegisterClient", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/JAMRegisterClientResponse")]
        bool JAMRegisterClient(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/JAMRegisterClient", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/JAMRegisterClientResponse")]
        System.Threading.Tasks.Task<bool> JAMRegisterClientAsync(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/NotifyInfoOrError", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/NotifyInfoOrErrorResponse")]
        void NotifyInfoOrError(TaskInfoContract taskInfoContract, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/NotifyInfoOrError", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/NotifyInfoOrErrorResponse")]
        System.Threading.Tasks.Task NotifyInfoOrErrorAsync(TaskInfoContract taskInfoContract, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/UpdateCommandStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/UpdateCommandStatusResponse")]
        void UpdateCommandStatus(string commandXML, string commandResults, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/UpdateCommandStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/UpdateCommandStatusResponse")]
        System.Threading.Tasks.Task UpdateCommandStatusAsync(string commandXML, string commandResults, string userid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetJAMRegistrationKeyforClient" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetJAMRegistrationKeyforClientRespo" +
            "nse")]
        string GetJAMRegistrationKeyforClient(int customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetJAMRegistrationKeyforClient" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoClientService/GetJAMRegistrationKeyforClientRespo" +
            "nse")]
        System.Threading.Tasks.Task<string> GetJAMRegistrationKeyforClientAsync(int customerId);
    }
}
