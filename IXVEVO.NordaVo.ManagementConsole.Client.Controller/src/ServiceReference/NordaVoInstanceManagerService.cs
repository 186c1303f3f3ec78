namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoInstanceManagerService")]
    public interface NordaVoInstanceManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCustomerInstanceLis" +
            "t", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCustomerInstanceLis" +
            "tResponse")]
        InstanceList[] GetCustomerInstanceList(int userId, int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCustomerInstanceLis" +
            "t", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCustomerInstanceLis" +
            "tResponse")]
        System.Threading.Tasks.Task<InstanceList[]> GetCustomerInstanceListAsync(int userId, int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetUserInstanceList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetUserInstanceList" +
            "Response")]
        InstanceList[] GetUserInstanceList(int userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetUserInstanceList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetUserInstanceList" +
            "Response")]
        System.Threading.Tasks.Task<InstanceList[]> GetUserInstanceListAsync(int userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetInstanceDetail", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetInstanceDetai" +
            "lResponse")]
        NordaVoInstanceDetail GetInstanceDetail(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetInstanceDetail", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetInstanceDetai" +
            "lResponse")]
        System.Threading.Tasks.Task<NordaVoInstanceDetail> GetInstanceDetailAsync(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetServerType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetServerTypeRe" +
            "sponse")]
        StringKeyValueDataContract[] GetServerType(int roleId, int instanceid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetServerType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetServerTypeRe" +
            "sponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetServerTypeAsync(int roleId, int instanceid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/AddInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/AddInstanceRes" +
            "ponse")]
        bool AddInstance(NordaVoInstanceDetail instanceDetail, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/AddInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/AddInstanceRes" +
            "ponse")]
        System.Threading.Tasks.Task<bool> AddInstanceAsync(NordaVoInstanceDetail instanceDetail, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateInstanc" +
            "eResponse")]
        bool UpdateInstance(NordaVoInstanceDetail instanceDetail, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateInstanc" +
            "eResponse")]
        System.Threading.Tasks.Task<bool> UpdateInstanceAsync(NordaVoInstanceDetail instanceDetail, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteInstanceRequestB" +
            "yId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteInstanceRequestB" +
            "yIdResponse")]
        bool DeleteInstanceRequestById(int instanceId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteInstanceRequestB" +
            "yId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteInstanceRequestB" +
            "yIdResponse")]
        System.Threading.Tasks.Task<bool> DeleteInstanceRequestByIdAsync(int instanceId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UnRegisterInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UnRegisterIns" +
            "tanceResponse")]
        bool UnRegisterInstance(int instanceId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UnRegisterInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UnRegisterIns" +
            "tanceResponse")]
        System.Threading.Tasks.Task<bool> UnRegisterInstanceAsync(int instanceId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetTargetedReleaseLis" +
            "t", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetTargetedReleaseLis" +
            "tResponse")]
        TargetedRelease[] GetTargetedReleaseList(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetTargetedReleaseLis" +
            "t", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetTargetedReleaseLis" +
            "tResponse")]
        System.Threading.Tasks.Task<TargetedRelease[]> GetTargetedReleaseListAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateTargetedRelease" +
            "List", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateTargetedRelease" +
            "ListResponse")]
        bool UpdateTargetedReleaseList(TargetedRelease[] targetedRelease, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateTargetedRelease" +
            "List", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateTargetedRelease" +
            "ListResponse")]
        System.Threading.Tasks.Task<bool> UpdateTargetedReleaseListAsync(TargetedRelease[] targetedRelease, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDuplexExternalComma" +
            "ndList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDuplexExternalComma" +
            "ndListResponse")]
        NordaVoInstanceDuplexExternalCommand[] GetDuplexExternalCommandList(int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDuplexExternalComma" +
            "ndList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDuplexExternalComma" +
            "ndListResponse")]
        System.Threading.Tasks.Task<NordaVoInstanceDuplexExternalCommand[]> GetDuplexExternalCommandListAsync(int instanceId, string userid, int roleId);

        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/CreateExternalCommand", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/CreateExternalComman" +
            "dResponse")]
        int CreateExternalCommand(NordaVoInstanceDuplexExternalCommand nordaVoInstanceDuplexExternalCommand, int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/CreateExternalCommand", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/CreateExternalComman" +
            "dResponse")]
        System.Threading.Tasks.Task<int> CreateExternalCommandAsync(NordaVoInstanceDuplexExternalCommand nordaVoInstanceDuplexExternalCommand, int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCommandStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCommandStatusRespons" +
            "e")]
        NordaVoInstanceDuplexCommandStatus[] GetCommandStatus(int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCommandStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetCommandStatusRespons" +
            "e")]
        System.Threading.Tasks.Task<NordaVoInstanceDuplexCommandStatus[]> GetCommandStatusAsync(int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDiagnosisResults", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDiagnosisResults" +
            "Response")]
        StringValueDataContract GetDiagnosisResults(int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDiagnosisResults", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetDiagnosisResults" +
            "Response")]
        System.Threading.Tasks.Task<StringValueDataContract> GetDiagnosisResultsAsync(int instanceId, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllVersions", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllVersionsRes" +
            "ponse")]
        ReleaseVersion[] GetAllVersions(string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllVersions", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllVersionsRes" +
            "ponse")]
        System.Threading.Tasks.Task<ReleaseVersion[]> GetAllVersionsAsync(string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMRegistrationKey" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMRegistrationKey" +
            "Response")]
        JAMRegistrationKey GetJAMRegistrationKey(string userid, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMRegistrationKey" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMRegistrationKey" +
            "Response")]
        System.Threading.Tasks.Task<JAMRegistrationKey> GetJAMRegistrationKeyAsync(string userid, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMConnectorDetails" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMConnectorDetails" +
            "Response")]
        JAMConnectorDetails GetJAMConnectorDetails(string connectorid, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMConnectorDetails" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetJAMConnectorDetails" +
            "Response")]
        System.Threading.Tasks.Task<JAMConnectorDetails> GetJAMConnectorDetailsAsync(string connectorid, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteJAMConnector", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteJAMConnectorRes" +
            "ponse")]
        bool DeleteJAMConnector(int connectorId, string customerId, string userid, string notes, string instanceId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteJAMConnector", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/DeleteJAMConnectorRes" +
            "ponse")]
        System.Threading.Tasks.Task<bool> DeleteJAMConnectorAsync(int connectorId, string customerId, string userid, string notes, string instanceId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllDeploymentStatus" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllDeploymentStatus" +
            "Response")]
        StringKeyValueDataContract[] GetAllDeploymentStatus(string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllDeploymentStatus" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllDeploymentStatus" +
            "Response")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetAllDeploymentStatusAsync(string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateAuthKey", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateAuthKeyRes" +
            "ponse")]
        bool UpdateAuthKey(StringValueDataContract[] stringValueDataContract, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateAuthKey", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/UpdateAuthKeyRes" +
            "ponse")]
        System.Threading.Tasks.Task<bool> UpdateAuthKeyAsync(StringValueDataContract[] stringValueDataContract, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllJAMConfigProperty" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllJAMConfigProperty" +
            "Response")]
        JAMConfigNodeInfo[] GetAllJAMConfigProperty(string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllJAMConfigProperty" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoInstanceManagerService/GetAllJAMConfigProperty" +
            "Response")]
        System.Threading.Tasks.Task<JAMConfigNodeInfo[]> GetAllJAMConfigPropertyAsync(string userid, int roleId);
    }
}
