namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class NordaVoFileTransferServiceClient : System.ServiceModel.ClientBase<NordaVoFileTransferService>, NordaVoFileTransferService {
        
        public NordaVoFileTransferServiceClient() {
        }
        
        public NordaVoFileTransferServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NordaVoFileTransferServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoFileTransferServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoFileTransferServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UploadFileResponse NordaVoFileTransferService.UploadFile(RemoteFileInfo request) {
            return base.Channel.UploadFile(request);
        }
        
        public void UploadFile(string FileName, int InstanceId, long Length, string UserId, System.IO.Stream FileByteStream) {
            RemoteFileInfo inValue = new RemoteFileInfo();
            inValue.FileName = FileName;
            inValue.InstanceId = InstanceId;
            inValue.Length = Length;
            inValue.UserId = UserId;
            inValue.FileByteStream = FileByteStream;
            UploadFileResponse retVal = ((NordaVoFileTransferService)(this)).UploadFile(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UploadFileResponse> NordaVoFileTransferService.UploadFileAsync(RemoteFileInfo request) {
            return base.Channel.UploadFileAsync(request);
        }
        
        public System.Threading.Tasks.Task<UploadFileResponse> UploadFileAsync(string FileName, int InstanceId,  long Length, string UserId,  System.IO.Stream FileByteStream) {
            RemoteFileInfo inValue = new RemoteFileInfo();
            inValue.FileName = FileName;
            inValue.InstanceId = InstanceId;
            inValue.Length = Length;
            inValue.UserId = UserId;
            inValue.FileByteStream = FileByteStream;
            return ((NordaVoFileTransferService)(this)).UploadFileAsync(inValue);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Heartbeat", WrapperNamespace="http://IXVEVO.NordaVo/ManagementConsole", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class HeartbeatRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=0)]
        public string registrationKey;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=1)]
        public string currentVersionNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=2)]
        public int installTypeSWOnlyMode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=3)]
        public string userid;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=4)]
        public string jamcVersion;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://IXVEVO.NordaVo/ManagementConsole", Order = 5)]
        public string commandXml;

        public HeartbeatRequest() {
        }
        
        public HeartbeatRequest(string registrationKey, string currentVersionNumber, int installTypeSWOnlyMode, string userid, string jamcVersion, string commandXml) {
            this.registrationKey = registrationKey;
            this.currentVersionNumber = currentVersionNumber;
            this.installTypeSWOnlyMode = installTypeSWOnlyMode;
            this.userid = userid;
            this.jamcVersion = jamcVersion;
            this.commandXml = commandXml;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="HeartbeatResponse", WrapperNamespace="http://IXVEVO.NordaVo/ManagementConsole", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class HeartbeatResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=0)]
        public int HeartbeatResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", Order=1)]
        public string commandXml;
        
        public HeartbeatResponse() {
        }
        
        public HeartbeatResponse(int HeartbeatResult, string commandXml) {
            this.HeartbeatResult = HeartbeatResult;
            this.commandXml = commandXml;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class NordaVoClientServiceClient : System.ServiceModel.ClientBase<NordaVoClientService>, NordaVoClientService {

        public NordaVoClientServiceClient() {
        }

        public NordaVoClientServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName) {
        }

        public NordaVoClientServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public NordaVoClientServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public NordaVoClientServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        HeartbeatResponse NordaVoClientService.Heartbeat(HeartbeatRequest request) {
            return base.Channel.Heartbeat(request);
        }

        public int Heartbeat(string registrationKey, string currentVersionNumber, int installTypeSWOnlyMode, string userid,
                             string jamcVersion, ref string commandXml) {
            HeartbeatRequest inValue = new HeartbeatRequest();
            inValue.registrationKey = registrationKey;
            inValue.currentVersionNumber = currentVersionNumber;
            inValue.installTypeSWOnlyMode = installTypeSWOnlyMode;
            inValue.userid = userid;
            inValue.jamcVersion = jamcVersion;
            inValue.commandXml = commandXml;
            HeartbeatResponse retVal = ((NordaVoClientService)(this)).Heartbeat(inValue);
            commandXml = retVal.commandXml;
            return retVal.HeartbeatResult;
        }

        public System.Threading.Tasks.Task<HeartbeatResponse> HeartbeatAsync(HeartbeatRequest request) {
            return base.Channel.HeartbeatAsync(request);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.TaskConfig GetTaskConfig(string registrationKey, IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.ClientHostServer clientHostServerInstance, IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.JAMConfigNodeInfo[] jamconfigInfo) {
            return base.Channel.GetTaskConfig(registrationKey, clientHostServerInstance, jamconfigInfo);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.TaskConfig> GetTaskConfigAsync(string registrationKey, IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.ClientHostServer clientHostServerInstance, IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.JAMConfigNodeInfo[] jamconfigInfo) {
            return base.Channel.GetTaskConfigAsync(registrationKey, clientHostServerInstance, jamconfigInfo);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.RegistrationStatus RegisterClient(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid) {
            return base.Channel.RegisterClient(registrationKey, customerId, currentVersion, installTypeSWOnlyMode, userid);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.RegistrationStatus> RegisterClientAsync(string registrationKey, int customerId, string currentVersion, int installTypeSWOnlyMode, string userid) {
            return base.Channel.RegisterClientAsync(registrationKey, customerId, currentVersion, installTypeSWOnlyMode, userid);
        }

        public bool JAMRegisterClient(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID) {
            return base.Channel.JAMRegisterClient(jamregistrationKey, jamFirstName, jamLastName, jamEmailId, jamPhone, jamNote, connectorId, connectorGUID);
        }

        public System.Threading.Tasks.Task<bool> JAMRegisterClientAsync(string jamregistrationKey, string jamFirstName, string jamLastName, string jamEmailId, string jamPhone, string jamNote, string connectorId, string connectorGUID) {
            return base.Channel.JAMRegisterClientAsync(jamregistrationKey, jamFirstName, jamLastName, jamEmailId, jamPhone, jamNote, connectorId, connectorGUID);
        }

        public void NotifyInfoOrError(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.TaskInfoContract taskInfoContract, string userid) {
            base.Channel.NotifyInfoOrError(taskInfoContract, userid);
        }

        public System.Threading.Tasks.Task NotifyInfoOrErrorAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.TaskInfoContract taskInfoContract, string userid) {
            return base.Channel.NotifyInfoOrErrorAsync(taskInfoContract, userid);
        }

        public void UpdateCommandStatus(string commandXML, string commandResults, string userid) {
            base.Channel.UpdateCommandStatus(commandXML, commandResults, userid);
        }

        public System.Threading.Tasks.Task UpdateCommandStatusAsync(string commandXML, string commandResults, string userid) {
            return base.Channel.UpdateCommandStatusAsync(commandXML, commandResults, userid);
        }

        public string GetJAMRegistrationKeyforClient(int customerId) {
            return base.Channel.GetJAMRegistrationKeyforClient(customerId);
        }

        public System.Threading.Tasks.Task<string> GetJAMRegistrationKeyforClientAsync(int customerId) {
            return base.Channel.GetJAMRegistrationKeyforClientAsync(customerId);
        }
    }

#if NORDAVO_ADMIN_REFERENCES // the admin-portal clients: nothing in the client calls them (README)
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class NordaVoCustomerManagerServiceClient : System.ServiceModel.ClientBase<NordaVoCustomerManagerService>, NordaVoCustomerManagerService {

        public NordaVoCustomerManagerServiceClient() {
        }

        public NordaVoCustomerManagerServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName) {
        }

        public NordaVoCustomerManagerServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public NordaVoCustomerManagerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress) {
        }

        public NordaVoCustomerManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress) {
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[] GetAllCustomers(int userUniqueId, int roleId, bool isJAMEnabled) {
            return base.Channel.GetAllCustomers(userUniqueId, roleId, isJAMEnabled);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[]> GetAllCustomersAsync(int userUniqueId, int roleId, bool isJAMEnabled) {
            return base.Channel.GetAllCustomersAsync(userUniqueId, roleId, isJAMEnabled);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails GetCustomerById(int customerId, int roleId) {
            return base.Channel.GetCustomerById(customerId, roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails> GetCustomerByIdAsync(int customerId, int roleId) {
            return base.Channel.GetCustomerByIdAsync(customerId, roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails[] GetCustomerByName(string customerNameSearchString, int roleId) {
            return base.Channel.GetCustomerByName(customerNameSearchString, roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails[]> GetCustomerByNameAsync(string customerNameSearchString, int roleId) {
            return base.Channel.GetCustomerByNameAsync(customerNameSearchString, roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.AllCustomers[] GetAllCustomerNames(int roleId) {
            return base.Channel.GetAllCustomerNames(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.AllCustomers[]> GetAllCustomerNamesAsync(int roleId) {
            return base.Channel.GetAllCustomerNamesAsync(roleId);
        }

        public bool ActivateOrDeactivateCustomerById(int customerId, bool activate, string userName, int roleId) {
            return base.Channel.ActivateOrDeactivateCustomerById(customerId, activate, userName, roleId);
        }

        public System.Threading.Tasks.Task<bool> ActivateOrDeactivateCustomerByIdAsync(int customerId, bool activate, string userName, int roleId) {
            return base.Channel.ActivateOrDeactivateCustomerByIdAsync(customerId, activate, userName, roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.FleetPreferences GetFleetPreferencesForCustomer(string K2CustomerId) {
            return base.Channel.GetFleetPreferencesForCustomer(K2CustomerId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.FleetPreferences> GetFleetPreferencesForCustomerAsync(string K2CustomerId) {
            return base.Channel.GetFleetPreferencesForCustomerAsync(K2CustomerId);
        }
        
        public bool DeleteCustomerRequestById(int customerId, string notes, string userid, int roleId) {
            return base.Channel.DeleteCustomerRequestById(customerId, notes, userid, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> DeleteCustomerRequestByIdAsync(int customerId, string notes, string userid, int roleId) {
            return base.Channel.DeleteCustomerRequestByIdAsync(customerId, notes, userid, roleId);
        }
        
        public bool AddCustomer(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails customerDetails, string userId, int roleId) {
            return base.Channel.AddCustomer(customerDetails, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> AddCustomerAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails customerDetails, string userId, int roleId) {
            return base.Channel.AddCustomerAsync(customerDetails, userId, roleId);
        }
        
        public bool UpdateCustomer(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails customerDetails, string userId, int roleId) {
            return base.Channel.UpdateCustomer(customerDetails, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> UpdateCustomerAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.NordaVoCustomerDetails customerDetails, string userId, int roleId) {
            return base.Channel.UpdateCustomerAsync(customerDetails, userId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapability[] GetCustomerCapabilityMasterList(int roleId) {
            return base.Channel.GetCustomerCapabilityMasterList(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerCapability[]> GetCustomerCapabilityMasterListAsync(int roleId) {
            return base.Channel.GetCustomerCapabilityMasterListAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerIndustries(int roleId) {
            return base.Channel.GetCustomerIndustries(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerIndustriesAsync(int roleId) {
            return base.Channel.GetCustomerIndustriesAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerInstances(int customerId, int roleId) {
            return base.Channel.GetCustomerInstances(customerId, roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerInstancesAsync(int customerId, int roleId) {
            return base.Channel.GetCustomerInstancesAsync(customerId, roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerServices(int roleId) {
            return base.Channel.GetCustomerServices(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerServicesAsync(int roleId) {
            return base.Channel.GetCustomerServicesAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerFleetPreferences[] GetCustomerFleetPreferences(int roleId) {
            return base.Channel.GetCustomerFleetPreferences(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerFleetPreferences[]> GetCustomerFleetPreferencesAsync(int roleId) {
            return base.Channel.GetCustomerFleetPreferencesAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerRefDocumentStatus(int roleId) {
            return base.Channel.GetCustomerRefDocumentStatus(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerRefDocumentStatusAsync(int roleId) {
            return base.Channel.GetCustomerRefDocumentStatusAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerServiceDeliveryInstructionStatus(int roleId) {
            return base.Channel.GetCustomerServiceDeliveryInstructionStatus(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerServiceDeliveryInstructionStatusAsync(int roleId) {
            return base.Channel.GetCustomerServiceDeliveryInstructionStatusAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerType(int roleId) {
            return base.Channel.GetCustomerType(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerTypeAsync(int roleId) {
            return base.Channel.GetCustomerTypeAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerEngagementType(int roleId) {
            return base.Channel.GetCustomerEngagementType(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerEngagementTypeAsync(int roleId) {
            return base.Channel.GetCustomerEngagementTypeAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerCapabilityServiceStatus(int roleId) {
            return base.Channel.GetCustomerCapabilityServiceStatus(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerCapabilityServiceStatusAsync(int roleId) {
            return base.Channel.GetCustomerCapabilityServiceStatusAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerProactiveServices(int roleId) {
            return base.Channel.GetCustomerProactiveServices(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerProactiveServicesAsync(int roleId) {
            return base.Channel.GetCustomerProactiveServicesAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetCustomerDeploymentStatus(int roleId) {
            return base.Channel.GetCustomerDeploymentStatus(roleId);
        }

        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetCustomerDeploymentStatusAsync(int roleId) {
            return base.Channel.GetCustomerDeploymentStatusAsync(roleId);
        }

        public bool SaveCustomer(System.IO.Stream stream) {
            return base.Channel.SaveCustomer(stream);
        }

        public System.Threading.Tasks.Task<bool> SaveCustomerAsync(System.IO.Stream stream) {
            return base.Channel.SaveCustomerAsync(stream);
        }

        public string[] GetCustomerAttachments(int customerId, int roleId) {
            return base.Channel.GetCustomerAttachments(customerId, roleId);
        }

        public System.Threading.Tasks.Task<string[]> GetCustomerAttachmentsAsync(int customerId, int roleId) {
            return base.Channel.GetCustomerAttachmentsAsync(customerId, roleId);
        }
        
        public bool UpdateCustomerDetailfromJAM(string k2Id, int roleId, int userId) {
            return base.Channel.UpdateCustomerDetailfromJAM(k2Id, roleId, userId);
        }
        
        public System.Threading.Tasks.Task<bool> UpdateCustomerDetailfromJAMAsync(string k2Id, int roleId, int userId) {
            return base.Channel.UpdateCustomerDetailfromJAMAsync(k2Id, roleId, userId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.JAMConnectorDetails[] GetAllConnectorsDetailforCustomer(int roleId, long customerId) {
            return base.Channel.GetAllConnectorsDetailforCustomer(roleId, customerId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.JAMConnectorDetails[]> GetAllConnectorsDetailforCustomerAsync(int roleId, long customerId) {
            return base.Channel.GetAllConnectorsDetailforCustomerAsync(roleId, customerId);
        }
        
        public bool UpdateOperationalStatus(int customerId, string userId, int roleId) {
            return base.Channel.UpdateOperationalStatus(customerId, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> UpdateOperationalStatusAsync(int customerId, string userId, int roleId) {
            return base.Channel.UpdateOperationalStatusAsync(customerId, userId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[] GetAllJamUnEnabledCustomers(int userUniqueId, int roleId, bool isJAMCustomerIdNull) {
            return base.Channel.GetAllJamUnEnabledCustomers(userUniqueId, roleId, isJAMCustomerIdNull);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[]> GetAllJamUnEnabledCustomersAsync(int userUniqueId, int roleId, bool isJAMCustomerIdNull) {
            return base.Channel.GetAllJamUnEnabledCustomersAsync(userUniqueId, roleId, isJAMCustomerIdNull);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[] GetAllMigratedCustomers(int userUniqueId, int roleId) {
            return base.Channel.GetAllMigratedCustomers(userUniqueId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[]> GetAllMigratedCustomersAsync(int userUniqueId, int roleId) {
            return base.Channel.GetAllMigratedCustomersAsync(userUniqueId, roleId);
        }
        
        public int SaveCapabilities(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[] customerList, int CapabilityId, string userId, int roleId) {
            return base.Channel.SaveCapabilities(customerList, CapabilityId, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<int> SaveCapabilitiesAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CustomerList[] customerList, int CapabilityId, string userId, int roleId) {
            return base.Channel.SaveCapabilitiesAsync(customerList, CapabilityId, userId, roleId);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class NordaVoUserManagerServiceClient : System.ServiceModel.ClientBase<NordaVoUserManagerService>, NordaVoUserManagerService {
        
        public NordaVoUserManagerServiceClient() {
        }
        
        public NordaVoUserManagerServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NordaVoUserManagerServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoUserManagerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoUserManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetOpsAndAdminUsers(int roleId) {
            return base.Channel.GetOpsAndAdminUsers(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetOpsAndAdminUsersAsync(int roleId) {
            return base.Channel.GetOpsAndAdminUsersAsync(roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllUserOtherthanAdmins(int roleId) {
            return base.Channel.GetAllUserOtherthanAdmins(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllUserOtherthanAdminsAsync(int roleId) {
            return base.Channel.GetAllUserOtherthanAdminsAsync(roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllUsers(int roleId) {
            return base.Channel.GetAllUsers(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllUsersAsync(int roleId) {
            return base.Channel.GetAllUsersAsync(roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User GetUsersByUserId(int userId, int roleId) {
            return base.Channel.GetUsersByUserId(userId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User> GetUsersByUserIdAsync(int userId, int roleId) {
            return base.Channel.GetUsersByUserIdAsync(userId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetUsersByCustomerId(int customerId, int roleId) {
            return base.Channel.GetUsersByCustomerId(customerId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetUsersByCustomerIdAsync(int customerId, int roleId) {
            return base.Channel.GetUsersByCustomerIdAsync(customerId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllCAofCustomer(int customerId, int roleId) {
            return base.Channel.GetAllCAofCustomer(customerId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllCAofCustomerAsync(int customerId, int roleId) {
            return base.Channel.GetAllCAofCustomerAsync(customerId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllCOofCustomer(int customerId, int roleId) {
            return base.Channel.GetAllCOofCustomer(customerId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllCOofCustomerAsync(int customerId, int roleId) {
            return base.Channel.GetAllCOofCustomerAsync(customerId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetUsersByInstanceId(int instanceId, int roleId) {
            return base.Channel.GetUsersByInstanceId(instanceId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetUsersByInstanceIdAsync(int instanceId, int roleId) {
            return base.Channel.GetUsersByInstanceIdAsync(instanceId, roleId);
        }
        
        public bool AddUser(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User user, string userId, int roleId) {
            return base.Channel.AddUser(user, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> AddUserAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User user, string userId, int roleId) {
            return base.Channel.AddUserAsync(user, userId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetUserDesignations(int roleId) {
            return base.Channel.GetUserDesignations(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetUserDesignationsAsync(int roleId) {
            return base.Channel.GetUserDesignationsAsync(roleId);
        }
        
        public bool DeleteUserRole(int userRoleId, int roleId) {
            return base.Channel.DeleteUserRole(userRoleId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> DeleteUserRoleAsync(int userRoleId, int roleId) {
            return base.Channel.DeleteUserRoleAsync(userRoleId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetAllRoles(int roleId) {
            return base.Channel.GetAllRoles(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetAllRolesAsync(int roleId) {
            return base.Channel.GetAllRolesAsync(roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetRolesForCustomer(int roleId) {
            return base.Channel.GetRolesForCustomer(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetRolesForCustomerAsync(int roleId) {
            return base.Channel.GetRolesForCustomerAsync(roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetRolesForInstance(int roleId) {
            return base.Channel.GetRolesForInstance(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetRolesForInstanceAsync(int roleId) {
            return base.Channel.GetRolesForInstanceAsync(roleId);
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser ValidateUser(string emailId, string empId) {
            return base.Channel.ValidateUser(emailId, empId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser> ValidateUserAsync(string emailId, string empId) {
            return base.Channel.ValidateUserAsync(emailId, empId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser ValidateAppUser(string appUser, string appPwd, string emailId, string empId, bool refresh) {
            return base.Channel.ValidateAppUser(appUser, appPwd, emailId, empId, refresh);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser> ValidateAppUserAsync(string appUser, string appPwd, string emailId, string empId, bool refresh) {
            return base.Channel.ValidateAppUserAsync(appUser, appPwd, emailId, empId, refresh);
        }
        
        public string ValidateApp(string appUser, string appPwd) {
            return base.Channel.ValidateApp(appUser, appPwd);
        }
        
        public System.Threading.Tasks.Task<string> ValidateAppAsync(string appUser, string appPwd) {
            return base.Channel.ValidateAppAsync(appUser, appPwd);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class NordaVoContactManagerServiceClient : System.ServiceModel.ClientBase<NordaVoContactManagerService>, NordaVoContactManagerService {
        
        public NordaVoContactManagerServiceClient() {
        }
        
        public NordaVoContactManagerServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public NordaVoContactManagerServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoContactManagerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public NordaVoContactManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] GetAllContactsForCustomer(int customerId, int roleId) {
            return base.Channel.GetAllContactsForCustomer(customerId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[]> GetAllContactsForCustomerAsync(int customerId, int roleId) {
            return base.Channel.GetAllContactsForCustomerAsync(customerId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] GetAllContactsForInstace(int instanceId, int roleId) {
            return base.Channel.GetAllContactsForInstace(instanceId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[]> GetAllContactsForInstaceAsync(int instanceId, int roleId) {
            return base.Channel.GetAllContactsForInstaceAsync(instanceId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[] GetAllContacts(int roleId) {
            return base.Channel.GetAllContacts(roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact[]> GetAllContactsAsync(int roleId) {
            return base.Channel.GetAllContactsAsync(roleId);
        }
        
        public bool DeleteContactForCustomerById(int customerId, int contactId, int roleId) {
            return base.Channel.DeleteContactForCustomerById(customerId, contactId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> DeleteContactForCustomerByIdAsync(int customerId, int contactId, int roleId) {
            return base.Channel.DeleteContactForCustomerByIdAsync(customerId, contactId, roleId);
        }
        
        public bool DeleteContactForInstanceById(int instanceId, int contactId, int roleId) {
            return base.Channel.DeleteContactForInstanceById(instanceId, contactId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> DeleteContactForInstanceByIdAsync(int instanceId, int contactId, int roleId) {
            return base.Channel.DeleteContactForInstanceByIdAsync(instanceId, contactId, roleId);
        }
        
        public bool AddContact(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact contact, string userId, int roleId) {
            return base.Channel.AddContact(contact, userId, roleId);
        }
        
        public System.Threading.Tasks.Task<bool> AddContactAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact contact, string userId, int roleId) {
            return base.Channel.AddContactAsync(contact, userId, roleId);
        }
        
        public IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact GetContactsByContactId(int contactId, int roleId) {
            return base.Channel.GetContactsByContactId(contactId, roleId);
        }
        
        public System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Contact> GetContactsByContactIdAsync(int contactId, int roleId) {
            return base.Channel.GetContactsByContactIdAsync(contactId, roleId);
        }
    }
#endif
}
