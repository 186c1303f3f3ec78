namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference
{
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.Threading.Tasks;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoReportService")]
    public interface NordaVoReportService
    {
        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseCustomerReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseCustomerReportD" +
            "ataResponse")]
        StringKeyValueDataContract[] GetRegionWiseCustomerReportData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseCustomerReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseCustomerReportD" +
            "ataResponse")]
        Task<StringKeyValueDataContract[]> GetRegionWiseCustomerReportDataAsync();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetAutoUpdateStatusReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetAutoUpdateStatusReportDat" +
            "aResponse")]
        StringKeyValueDataContract[] GetAutoUpdateStatusReportData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetAutoUpdateStatusReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetAutoUpdateStatusReportDat" +
            "aResponse")]
        Task<StringKeyValueDataContract[]> GetAutoUpdateStatusReportDataAsync();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetImplementationModelReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetImplementationModelReport" +
            "DataResponse")]
        StringKeyValueDataContract[] GetImplementationModelReportData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetImplementationModelReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetImplementationModelReport" +
            "DataResponse")]
        Task<StringKeyValueDataContract[]> GetImplementationModelReportDataAsync();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetCustomerIndustryReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetCustomerIndustryReportData" +
            "Response")]
        StringKeyValueDataContract[] GetCustomerIndustryReportData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetCustomerIndustryReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetCustomerIndustryReportData" +
            "Response")]
        Task<StringKeyValueDataContract[]> GetCustomerIndustryReportDataAsync();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseInstanceReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseInstanceReportD" +
            "ataResponse")]
        StringKeyValueDataContract[] GetRegionWiseInstanceReportData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseInstanceReportData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetRegionWiseInstanceReportD" +
            "ataResponse")]
        Task<StringKeyValueDataContract[]> GetRegionWiseInstanceReportDataAsync();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetToolsEnabledForCustomerData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetToolsEnabledForCustomerData" +
            "Response")]
        StringKeyValueDataContract[] GetToolsEnabledForCustomerData();

        [OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetToolsEnabledForCustomerData", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoReportService/GetToolsEnabledForCustomerData" +
            "Response")]
        Task<StringKeyValueDataContract[]> GetToolsEnabledForCustomerDataAsync();
    }
}
