namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoCustomerManagerService")]
    public interface NordaVoCustomerManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomersResponse")]
        CustomerList[] GetAllCustomers(int userUniqueId, int roleId, bool isJAMEnabled);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomersResponse")]
        System.Threading.Tasks.Task<CustomerList[]> GetAllCustomersAsync(int userUniqueId, int roleId, bool isJAMEnabled);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByIdResponse" +
            "")]
        NordaVoCustomerDetails GetCustomerById(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByIdResponse" +
            "")]
        System.Threading.Tasks.Task<NordaVoCustomerDetails> GetCustomerByIdAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByName", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByNameResponse" +
            "")]
        NordaVoCustomerDetails[] GetCustomerByName(string customerNameSearchString, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByName", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerByNameResponse" +
            "")]
        System.Threading.Tasks.Task<NordaVoCustomerDetails[]> GetCustomerByNameAsync(string customerNameSearchString, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomerNames", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomerNamesResponse" +
            "")]
        AllCustomers[] GetAllCustomerNames(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomerNames", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllCustomerNamesResponse" +
            "")]
        System.Threading.Tasks.Task<AllCustomers[]> GetAllCustomerNamesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/ActivateOrDeactivateCu" +
            "stomerById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/ActivateOrDeactivateCu" +
            "stomerByIdResponse")]
        bool ActivateOrDeactivateCustomerById(int customerId, bool activate, string userName, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/ActivateOrDeactivateCu" +
            "stomerById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/ActivateOrDeactivateCu" +
            "stomerByIdResponse")]
        System.Threading.Tasks.Task<bool> ActivateOrDeactivateCustomerByIdAsync(int customerId, bool activate, string userName, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetFleetPreferencesF" +
            "orCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetFleetPreferencesF" +
            "orCustomerResponse")]
        FleetPreferences GetFleetPreferencesForCustomer(string K2CustomerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetFleetPreferencesF" +
            "orCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetFleetPreferencesF" +
            "orCustomerResponse")]
        System.Threading.Tasks.Task<FleetPreferences> GetFleetPreferencesForCustomerAsync(string K2CustomerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/DeleteCustomerReques" +
            "tById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/DeleteCustomerReques" +
            "tByIdResponse")]
        bool DeleteCustomerRequestById(int customerId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/DeleteCustomerReques" +
            "tById", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/DeleteCustomerReques" +
            "tByIdResponse")]
        System.Threading.Tasks.Task<bool> DeleteCustomerRequestByIdAsync(int customerId, string notes, string userid, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/AddCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/AddCustomerResponse")]
        bool AddCustomer(NordaVoCustomerDetails customerDetails, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/AddCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/AddCustomerResponse")]
        System.Threading.Tasks.Task<bool> AddCustomerAsync(NordaVoCustomerDetails customerDetails, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerResponse")]
        bool UpdateCustomer(NordaVoCustomerDetails customerDetails, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerResponse")]
        System.Threading.Tasks.Task<bool> UpdateCustomerAsync(NordaVoCustomerDetails customerDetails, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabilityM" +
            "asterList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabilityM" +
            "asterListResponse")]
        CustomerCapability[] GetCustomerCapabilityMasterList(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabilityM" +
            "asterList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabilityM" +
            "asterListResponse")]
        System.Threading.Tasks.Task<CustomerCapability[]> GetCustomerCapabilityMasterListAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerIndustries", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerIndustriesRes" +
            "ponse")]
        StringKeyValueDataContract[] GetCustomerIndustries(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerIndustries", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerIndustriesRes" +
            "ponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerIndustriesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerInstance" +
            "s", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerInstance" +
            "sResponse")]
        StringKeyValueDataContract[] GetCustomerInstances(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerInstance" +
            "s", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerInstance" +
            "sResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerInstancesAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServices" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServices" +
            "Response")]
        StringKeyValueDataContract[] GetCustomerServices(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServices" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServices" +
            "Response")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerServicesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerFleetPrefe" +
            "rences", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerFleetPrefe" +
            "rencesResponse")]
        CustomerFleetPreferences[] GetCustomerFleetPreferences(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerFleetPrefe" +
            "rences", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerFleetPrefe" +
            "rencesResponse")]
        System.Threading.Tasks.Task<CustomerFleetPreferences[]> GetCustomerFleetPreferencesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerRefDocume" +
            "ntStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerRefDocume" +
            "ntStatusResponse")]
        StringKeyValueDataContract[] GetCustomerRefDocumentStatus(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerRefDocume" +
            "ntStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerRefDocume" +
            "ntStatusResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerRefDocumentStatusAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServiceDe" +
            "liveryInstructionStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServiceDe" +
            "liveryInstructionStatusResponse")]
        StringKeyValueDataContract[] GetCustomerServiceDeliveryInstructionStatus(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServiceDe" +
            "liveryInstructionStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerServiceDe" +
            "liveryInstructionStatusResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerServiceDeliveryInstructionStatusAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerTypeRes" +
            "ponse")]
        StringKeyValueDataContract[] GetCustomerType(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerTypeRes" +
            "ponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerTypeAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerEngageme" +
            "ntType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerEngageme" +
            "ntTypeResponse")]
        StringKeyValueDataContract[] GetCustomerEngagementType(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerEngageme" +
            "ntType", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerEngageme" +
            "ntTypeResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerEngagementTypeAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabili" +
            "tyServiceStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabili" +
            "tyServiceStatusResponse")]
        StringKeyValueDataContract[] GetCustomerCapabilityServiceStatus(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabili" +
            "tyServiceStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerCapabili" +
            "tyServiceStatusResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerCapabilityServiceStatusAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerProactiv" +
            "eServices", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerProactiv" +
            "eServicesResponse")]
        StringKeyValueDataContract[] GetCustomerProactiveServices(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerProactiv" +
            "eServices", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerProactiv" +
            "eServicesResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerProactiveServicesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerDeployme" +
            "ntStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerDeployme" +
            "ntStatusResponse")]
        StringKeyValueDataContract[] GetCustomerDeploymentStatus(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerDeployme" +
            "ntStatus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerDeployme" +
            "ntStatusResponse")]
        System.Threading.Tasks.Task<StringKeyValueDataContract[]> GetCustomerDeploymentStatusAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCustomerResponse")]
        bool SaveCustomer(System.IO.Stream stream);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCustomerResponse")]
        System.Threading.Tasks.Task<bool> SaveCustomerAsync(System.IO.Stream stream);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerAttachmen" +
            "ts", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerAttachmen" +
            "tsResponse")]
        string[] GetCustomerAttachments(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerAttachmen" +
            "ts", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetCustomerAttachmen" +
            "tsResponse")]
        System.Threading.Tasks.Task<string[]> GetCustomerAttachmentsAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerDetail" +
            "fromJAM", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerDetail" +
            "fromJAMResponse")]
        bool UpdateCustomerDetailfromJAM(string k2Id, int roleId, int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerDetail" +
            "fromJAM", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateCustomerDetail" +
            "fromJAMResponse")]
        System.Threading.Tasks.Task<bool> UpdateCustomerDetailfromJAMAsync(string k2Id, int roleId, int userId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllConnectorsDet" +
            "ailforCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllConnectorsDet" +
            "ailforCustomerResponse")]
        JAMConnectorDetails[] GetAllConnectorsDetailforCustomer(int roleId, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllConnectorsDet" +
            "ailforCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllConnectorsDet" +
            "ailforCustomerResponse")]
        System.Threading.Tasks.Task<JAMConnectorDetails[]> GetAllConnectorsDetailforCustomerAsync(int roleId, long customerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateOperationalSta" +
            "tus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateOperationalSta" +
            "tusResponse")]
        bool UpdateOperationalStatus(int customerId, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateOperationalSta" +
            "tus", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/UpdateOperationalSta" +
            "tusResponse")]
        System.Threading.Tasks.Task<bool> UpdateOperationalStatusAsync(int customerId, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllJamUnEnabledCu" +
            "stomers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllJamUnEnabledCu" +
            "stomersResponse")]
        CustomerList[] GetAllJamUnEnabledCustomers(int userUniqueId, int roleId, bool isJAMCustomerIdNull);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllJamUnEnabledCu" +
            "stomers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllJamUnEnabledCu" +
            "stomersResponse")]
        System.Threading.Tasks.Task<CustomerList[]> GetAllJamUnEnabledCustomersAsync(int userUniqueId, int roleId, bool isJAMCustomerIdNull);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllMigratedCustom" +
            "ers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllMigratedCustom" +
            "ersResponse")]
        CustomerList[] GetAllMigratedCustomers(int userUniqueId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllMigratedCustom" +
            "ers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/GetAllMigratedCustom" +
            "ersResponse")]
        System.Threading.Tasks.Task<CustomerList[]> GetAllMigratedCustomersAsync(int userUniqueId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCapabilities", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCapabilitiesRespo" +
            "nse")]
        int SaveCapabilities(CustomerList[] customerList, int CapabilityId, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCapabilities", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCustomerManagerService/SaveCapabilitiesRespo" +
            "nse")]
        System.Threading.Tasks.Task<int> SaveCapabilitiesAsync(CustomerList[] customerList, int CapabilityId, string userId, int roleId);
    }
}
