namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoUserManagerService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface NordaVoUserManagerService {
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetOpsAndAdminUsers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetOpsAndAdminUsersResponse" +
            "")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetOpsAndAdminUsers(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetOpsAndAdminUsers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetOpsAndAdminUsersResponse" +
            "")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetOpsAndAdminUsersAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUserOtherthanAdmins", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUserOtherthanAdminsRes" +
            "ponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllUserOtherthanAdmins(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUserOtherthanAdmins", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUserOtherthanAdminsRes" +
            "ponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllUserOtherthanAdminsAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUsers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUsersResponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllUsers(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUsers", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllUsersResponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllUsersAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByUserId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByUserIdRespo" +
            "nse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User GetUsersByUserId(int userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByUserId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByUserIdRespo" +
            "nse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User> GetUsersByUserIdAsync(int userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByCustomerId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByCustomerIdR" +
            "esponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetUsersByCustomerId(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByCustomerId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByCustomerIdR" +
            "esponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetUsersByCustomerIdAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCAofCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCAofCustomerRespo" +
            "nse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllCAofCustomer(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCAofCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCAofCustomerRespo" +
            "nse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllCAofCustomerAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCOofCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCOofCustomerRespo" +
            "nse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetAllCOofCustomer(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCOofCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllCOofCustomerRespo" +
            "nse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetAllCOofCustomerAsync(int customerId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByInstanceId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByInstanceIdR" +
            "esponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[] GetUsersByInstanceId(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByInstanceId", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUsersByInstanceIdR" +
            "esponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User[]> GetUsersByInstanceIdAsync(int instanceId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/AddUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/AddUserResponse")]
        bool AddUser(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User user, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/AddUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/AddUserResponse")]
        System.Threading.Tasks.Task<bool> AddUserAsync(IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.User user, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUserDesignations", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUserDesignations" +
            "Response")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[] GetUserDesignations(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUserDesignations", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetUserDesignations" +
            "Response")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.StringKeyValueDataContract[]> GetUserDesignationsAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/DeleteUserRole", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/DeleteUserRoleRespons" +
            "e")]
        bool DeleteUserRole(int userRoleId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/DeleteUserRole", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/DeleteUserRoleRespons" +
            "e")]
        System.Threading.Tasks.Task<bool> DeleteUserRoleAsync(int userRoleId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllRoles", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllRolesResp" +
            "onse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetAllRoles(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllRoles", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetAllRolesResp" +
            "onse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetAllRolesAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForCustome" +
            "rResponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetRolesForCustomer(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForCustomer", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForCustome" +
            "rResponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetRolesForCustomerAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForInsta" +
            "nceResponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[] GetRolesForInstance(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForInstance", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/GetRolesForInsta" +
            "nceResponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.Role[]> GetRolesForInstanceAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateUserRespon" +
            "se")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser ValidateUser(string emailId, string empId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateUserRespon" +
            "se")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser> ValidateUserAsync(string emailId, string empId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppUserRe" +
            "sponse")]
        IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser ValidateAppUser(string appUser, string appPwd, string emailId, string empId, bool refresh);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppUser", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppUserRe" +
            "sponse")]
        System.Threading.Tasks.Task<IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference.CurrentUser> ValidateAppUserAsync(string appUser, string appPwd, string emailId, string empId, bool refresh);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateApp", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppRespo" +
            "nse")]
        string ValidateApp(string appUser, string appPwd);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateApp", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoUserManagerService/ValidateAppRespo" +
            "nse")]
        System.Threading.Tasks.Task<string> ValidateAppAsync(string appUser, string appPwd);
    }
}
