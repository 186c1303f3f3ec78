using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference
{
    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class NordaVoInstanceManagerServiceClient : ClientBase<NordaVoInstanceManagerService>, NordaVoInstanceManagerService
    {
        public NordaVoInstanceManagerServiceClient()
        {
        }

        public NordaVoInstanceManagerServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public NordaVoInstanceManagerServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoInstanceManagerServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoInstanceManagerServiceClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public InstanceList[] GetCustomerInstanceList(int userId, int customerId, int roleId)
        {
            return base.Channel.GetCustomerInstanceList(userId, customerId, roleId);
        }

        public Task<InstanceList[]> GetCustomerInstanceListAsync(int userId, int customerId, int roleId)
        {
            return base.Channel.GetCustomerInstanceListAsync(userId, customerId, roleId);
        }

        public InstanceList[] GetUserInstanceList(int userId, int roleId)
        {
            return base.Channel.GetUserInstanceList(userId, roleId);
        }

        public Task<InstanceList[]> GetUserInstanceListAsync(int userId, int roleId)
        {
            return base.Channel.GetUserInstanceListAsync(userId, roleId);
        }

        public NordaVoInstanceDetail GetInstanceDetail(int instanceId, int roleId)
        {
            return base.Channel.GetInstanceDetail(instanceId, roleId);
        }

        public Task<NordaVoInstanceDetail> GetInstanceDetailAsync(int instanceId, int roleId)
        {
            return base.Channel.GetInstanceDetailAsync(instanceId, roleId);
        }

        public StringKeyValueDataContract[] GetServerType(int roleId, int instanceid)
        {
            return base.Channel.GetServerType(roleId, instanceid);
        }

        public Task<StringKeyValueDataContract[]> GetServerTypeAsync(int roleId, int instanceid)
        {
            return base.Channel.GetServerTypeAsync(roleId, instanceid);
        }

        public bool AddInstance(NordaVoInstanceDetail instanceDetail, string userId, int roleId)
        {
            return base.Channel.AddInstance(instanceDetail, userId, roleId);
        }

        public Task<bool> AddInstanceAsync(NordaVoInstanceDetail instanceDetail, string userId, int roleId)
        {
            return base.Channel.AddInstanceAsync(instanceDetail, userId, roleId);
        }

        public bool UpdateInstance(NordaVoInstanceDetail instanceDetail, string userId, int roleId)
        {
            return base.Channel.UpdateInstance(instanceDetail, userId, roleId);
        }

        public Task<bool> UpdateInstanceAsync(NordaVoInstanceDetail instanceDetail, string userId, int roleId)
        {
            return base.Channel.UpdateInstanceAsync(instanceDetail, userId, roleId);
        }

        public bool DeleteInstanceRequestById(int instanceId, string notes, string userid, int roleId)
        {
            return base.Channel.DeleteInstanceRequestById(instanceId, notes, userid, roleId);
        }

        public Task<bool> DeleteInstanceRequestByIdAsync(int instanceId, string notes, string userid, int roleId)
        {
            return base.Channel.DeleteInstanceRequestByIdAsync(instanceId, notes, userid, roleId);
        }

        public bool UnRegisterInstance(int instanceId, string notes, string userid, int roleId)
        {
            return base.Channel.UnRegisterInstance(instanceId, notes, userid, roleId);
        }

        public Task<bool> UnRegisterInstanceAsync(int instanceId, string notes, string userid, int roleId)
        {
            return base.Channel.UnRegisterInstanceAsync(instanceId, notes, userid, roleId);
        }

        public TargetedRelease[] GetTargetedReleaseList(int roleId)
        {
            return base.Channel.GetTargetedReleaseList(roleId);
        }

        public Task<TargetedRelease[]> GetTargetedReleaseListAsync(int roleId)
        {
            return base.Channel.GetTargetedReleaseListAsync(roleId);
        }

        public bool UpdateTargetedReleaseList(TargetedRelease[] targetedRelease, string userId, int roleId)
        {
            return base.Channel.UpdateTargetedReleaseList(targetedRelease, userId, roleId);
        }

        public Task<bool> UpdateTargetedReleaseListAsync(TargetedRelease[] targetedRelease, string userId, int roleId)
        {
            return base.Channel.UpdateTargetedReleaseListAsync(targetedRelease, userId, roleId);
        }

        public NordaVoInstanceDuplexExternalCommand[] GetDuplexExternalCommandList(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetDuplexExternalCommandList(instanceId, userid, roleId);
        }

        public Task<NordaVoInstanceDuplexExternalCommand[]> GetDuplexExternalCommandListAsync(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetDuplexExternalCommandListAsync(instanceId, userid, roleId);
        }

        public int CreateExternalCommand(NordaVoInstanceDuplexExternalCommand nordaVoInstanceDuplexExternalCommand, int instanceId, string userid, int roleId)
        {
            return base.Channel.CreateExternalCommand(nordaVoInstanceDuplexExternalCommand, instanceId, userid, roleId);
        }

        public Task<int> CreateExternalCommandAsync(NordaVoInstanceDuplexExternalCommand nordaVoInstanceDuplexExternalCommand, int instanceId, string userid, int roleId)
        {
            return base.Channel.CreateExternalCommandAsync(nordaVoInstanceDuplexExternalCommand, instanceId, userid, roleId);
        }

        public NordaVoInstanceDuplexCommandStatus[] GetCommandStatus(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetCommandStatus(instanceId, userid, roleId);
        }

        public Task<NordaVoInstanceDuplexCommandStatus[]> GetCommandStatusAsync(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetCommandStatusAsync(instanceId, userid, roleId);
        }

        public StringValueDataContract GetDiagnosisResults(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetDiagnosisResults(instanceId, userid, roleId);
        }

        public Task<StringValueDataContract> GetDiagnosisResultsAsync(int instanceId, string userid, int roleId)
        {
            return base.Channel.GetDiagnosisResultsAsync(instanceId, userid, roleId);
        }

        public ReleaseVersion[] GetAllVersions(string userid, int roleId)
        {
            return base.Channel.GetAllVersions(userid, roleId);
        }

        public Task<ReleaseVersion[]> GetAllVersionsAsync(string userid, int roleId)
        {
            return base.Channel.GetAllVersionsAsync(userid, roleId);
        }

        public JAMRegistrationKey GetJAMRegistrationKey(string userid, long customerId)
        {
            return base.Channel.GetJAMRegistrationKey(userid, customerId);
        }

        public Task<JAMRegistrationKey> GetJAMRegistrationKeyAsync(string userid, long customerId)
        {
            return base.Channel.GetJAMRegistrationKeyAsync(userid, customerId);
        }

        public JAMConnectorDetails GetJAMConnectorDetails(string connectorid, long customerId)
        {
            return base.Channel.GetJAMConnectorDetails(connectorid, customerId);
        }

        public Task<JAMConnectorDetails> GetJAMConnectorDetailsAsync(string connectorid, long customerId)
        {
            return base.Channel.GetJAMConnectorDetailsAsync(connectorid, customerId);
        }

        public bool DeleteJAMConnector(int connectorId, string customerId, string userid, string notes, string instanceId)
        {
            return base.Channel.DeleteJAMConnector(connectorId, customerId, userid, notes, instanceId);
        }

        public Task<bool> DeleteJAMConnectorAsync(int connectorId, string customerId, string userid, string notes, string instanceId)
        {
            return base.Channel.DeleteJAMConnectorAsync(connectorId, customerId, userid, notes, instanceId);
        }

        public StringKeyValueDataContract[] GetAllDeploymentStatus(string userid, int roleId)
        {
            return base.Channel.GetAllDeploymentStatus(userid, roleId);
        }

        public Task<StringKeyValueDataContract[]> GetAllDeploymentStatusAsync(string userid, int roleId)
        {
            return base.Channel.GetAllDeploymentStatusAsync(userid, roleId);
        }

        public bool UpdateAuthKey(StringValueDataContract[] stringValueDataContract, string userId, int roleId)
        {
            return base.Channel.UpdateAuthKey(stringValueDataContract, userId, roleId);
        }

        public Task<bool> UpdateAuthKeyAsync(StringValueDataContract[] stringValueDataContract, string userId, int roleId)
        {
            return base.Channel.UpdateAuthKeyAsync(stringValueDataContract, userId, roleId);
        }

        public JAMConfigNodeInfo[] GetAllJAMConfigProperty(string userid, int roleId)
        {
            return base.Channel.GetAllJAMConfigProperty(userid, roleId);
        }

        public Task<JAMConfigNodeInfo[]> GetAllJAMConfigPropertyAsync(string userid, int roleId)
        {
            return base.Channel.GetAllJAMConfigPropertyAsync(userid, roleId);
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class NordaVoCommonServiceClient : ClientBase<NordaVoCommonService>, NordaVoCommonService
    {
        public NordaVoCommonServiceClient()
        {
        }

        public NordaVoCommonServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public NordaVoCommonServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoCommonServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoCommonServiceClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public GeoRegion[] GetAllGeoRegionList(int roleId)
        {
            return base.Channel.GetAllGeoRegionList(roleId);
        }

        public Task<GeoRegion[]> GetAllGeoRegionListAsync(int roleId)
        {
            return base.Channel.GetAllGeoRegionListAsync(roleId);
        }

        public ServiceProvider[] GetAllServiceProviderList(int roleId)
        {
            return base.Channel.GetAllServiceProviderList(roleId);
        }

        public Task<ServiceProvider[]> GetAllServiceProviderListAsync(int roleId)
        {
            return base.Channel.GetAllServiceProviderListAsync(roleId);
        }

        public Country[] GetAllCountryListForGeoRegion(int geoRegionId, int roleId)
        {
            return base.Channel.GetAllCountryListForGeoRegion(geoRegionId, roleId);
        }

        public Task<Country[]> GetAllCountryListForGeoRegionAsync(int geoRegionId, int roleId)
        {
            return base.Channel.GetAllCountryListForGeoRegionAsync(geoRegionId, roleId);
        }

        public Region[] GetAllRegionListForCountry(int countryId, int roleId)
        {
            return base.Channel.GetAllRegionListForCountry(countryId, roleId);
        }

        public Task<Region[]> GetAllRegionListForCountryAsync(int countryId, int roleId)
        {
            return base.Channel.GetAllRegionListForCountryAsync(countryId, roleId);
        }

        public PendingDeleteRequests[] GetAllPendingDeleteRequests(int roleId)
        {
            return base.Channel.GetAllPendingDeleteRequests(roleId);
        }

        public Task<PendingDeleteRequests[]> GetAllPendingDeleteRequestsAsync(int roleId)
        {
            return base.Channel.GetAllPendingDeleteRequestsAsync(roleId);
        }

        public bool ConfirmDeleteRequests(PendingDeleteRequests[] pendingDeleteRequests, string userId, int roleId)
        {
            return base.Channel.ConfirmDeleteRequests(pendingDeleteRequests, userId, roleId);
        }

        public Task<bool> ConfirmDeleteRequestsAsync(PendingDeleteRequests[] pendingDeleteRequests, string userId, int roleId)
        {
            return base.Channel.ConfirmDeleteRequestsAsync(pendingDeleteRequests, userId, roleId);
        }
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class NordaVoReportServiceClient : ClientBase<NordaVoReportService>, NordaVoReportService
    {
        public NordaVoReportServiceClient()
        {
        }

        public NordaVoReportServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public NordaVoReportServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoReportServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public NordaVoReportServiceClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public StringKeyValueDataContract[] GetRegionWiseCustomerReportData()
        {
            return base.Channel.GetRegionWiseCustomerReportData();
        }

        public Task<StringKeyValueDataContract[]> GetRegionWiseCustomerReportDataAsync()
        {
            return base.Channel.GetRegionWiseCustomerReportDataAsync();
        }

        public StringKeyValueDataContract[] GetAutoUpdateStatusReportData()
        {
            return base.Channel.GetAutoUpdateStatusReportData();
        }

        public Task<StringKeyValueDataContract[]> GetAutoUpdateStatusReportDataAsync()
        {
            return base.Channel.GetAutoUpdateStatusReportDataAsync();
        }

        public StringKeyValueDataContract[] GetImplementationModelReportData()
        {
            return base.Channel.GetImplementationModelReportData();
        }

        public Task<StringKeyValueDataContract[]> GetImplementationModelReportDataAsync()
        {
            return base.Channel.GetImplementationModelReportDataAsync();
        }

        public StringKeyValueDataContract[] GetCustomerIndustryReportData()
        {
            return base.Channel.GetCustomerIndustryReportData();
        }

        public Task<StringKeyValueDataContract[]> GetCustomerIndustryReportDataAsync()
        {
            return base.Channel.GetCustomerIndustryReportDataAsync();
        }

        public StringKeyValueDataContract[] GetRegionWiseInstanceReportData()
        {
            return base.Channel.GetRegionWiseInstanceReportData();
        }

        public Task<StringKeyValueDataContract[]> GetRegionWiseInstanceReportDataAsync()
        {
            return base.Channel.GetRegionWiseInstanceReportDataAsync();
        }

        public StringKeyValueDataContract[] GetToolsEnabledForCustomerData()
        {
            return base.Channel.GetToolsEnabledForCustomerData();
        }

        public Task<StringKeyValueDataContract[]> GetToolsEnabledForCustomerDataAsync()
        {
            return base.Channel.GetToolsEnabledForCustomerDataAsync();
        }
    }
}
