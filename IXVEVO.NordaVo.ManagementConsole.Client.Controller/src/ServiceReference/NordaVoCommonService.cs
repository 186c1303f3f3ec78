using System.ServiceModel;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    /// <summary>
    /// Defines the service contract for the Mgt Server Web Service
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoCommonService")]
    public interface NordaVoCommonService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllGeoRegionList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllGeoRegionListResponse")]
        GeoRegion[] GetAllGeoRegionList(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllGeoRegionList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllGeoRegionListResponse")]
        System.Threading.Tasks.Task<GeoRegion[]> GetAllGeoRegionListAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllServiceProviderList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllServiceProviderListResponse")]
        ServiceProvider[] GetAllServiceProviderList(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllServiceProviderList", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllServiceProviderListResponse")]
        System.Threading.Tasks.Task<ServiceProvider[]> GetAllServiceProviderListAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllCountryListForGeoRegion", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllCountryListForGeoRegionResponse")]
        Country[] GetAllCountryListForGeoRegion(int geoRegionId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllCountryListForGeoRegion", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllCountryListForGeoRegionResponse")]
        System.Threading.Tasks.Task<Country[]> GetAllCountryListForGeoRegionAsync(int geoRegionId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllRegionListForCountry", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllRegionListForCountryResponse")]
        Region[] GetAllRegionListForCountry(int countryId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllRegionListForCountry", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllRegionListForCountryResponse")]
        System.Threading.Tasks.Task<Region[]> GetAllRegionListForCountryAsync(int countryId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllPendingDeleteRequests", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllPendingDeleteRequestsResponse")]
        PendingDeleteRequests[] GetAllPendingDeleteRequests(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllPendingDeleteRequests", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/GetAllPendingDeleteRequestsResponse")]
        System.Threading.Tasks.Task<PendingDeleteRequests[]> GetAllPendingDeleteRequestsAsync(int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/ConfirmDeleteRequests", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/ConfirmDeleteRequestsResponse")]
        bool ConfirmDeleteRequests(PendingDeleteRequests[] pendingDeleteRequests, string userId, int roleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/ConfirmDeleteRequests", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoCommonService/ConfirmDeleteRequestsResponse")]
        System.Threading.Tasks.Task<bool> ConfirmDeleteRequestsAsync(PendingDeleteRequests[] pendingDeleteRequests, string userId, int roleId);
    }
}
