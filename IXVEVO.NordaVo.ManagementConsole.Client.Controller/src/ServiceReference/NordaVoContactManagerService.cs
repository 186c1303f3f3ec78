namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoContactManagerService")]
    public interface NordaVoContactManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForCustomer" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForCustomerRespo" +
            "nse")]
        Contact[] GetAllContactsForCustomer(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForCustomer" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForCustomerRespo" +
            "nse")]
        System.Threading.Tasks.Task<Contact[]> GetAllContactsForCustomerAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForInstace" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForInstaceRespon" +
            "se")]
        Contact[] GetAllContactsForInstace(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForInstace" +
            "", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsForInstaceRespon" +
            "se")]
        System.Threading.Tasks.Task<Contact[]> GetAllContactsForInstaceAsync(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContacts", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsResponse")]
        Contact[] GetAllContacts(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContacts", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetAllContactsResponse")]
        System.Threading.Tasks.Task<Contact[]> GetAllContactsAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForCustomerByI" +
            "d", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForCustomerById" +
            "Response")]
        bool DeleteContactForCustomerById(int customerId, int contactId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForCustomerByI" +
            "d", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForCustomerById" +
            "Response")]
        System.Threading.Tasks.Task<bool> DeleteContactForCustomerByIdAsync(int customerId, int contactId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForInstanceB" +
            "yId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForInstanceBy" +
            "IdResponse")]
        bool DeleteContactForInstanceById(int instanceId, int contactId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForInstanceB" +
            "yId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/DeleteContactForInstanceBy" +
            "IdResponse")]
        System.Threading.Tasks.Task<bool> DeleteContactForInstanceByIdAsync(int instanceId, int contactId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/AddContact", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/AddContactResponse")]
        bool AddContact(Contact contact, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/AddContact", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/AddContactResponse")]
        System.Threading.Tasks.Task<bool> AddContactAsync(Contact contact, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetContactsByContactId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetContactsByContactIdResp" +
            "onse")]
        Contact GetContactsByContactId(int contactId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetContactsByContactId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoContactManagerService/GetContactsByContactIdResp" +
            "onse")]
        System.Threading.Tasks.Task<Contact> GetContactsByContactIdAsync(int contactId, int roleId);
    }
}
