namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://IXVEVO.NordaVo/ManagementConsole", ConfigurationName="ServiceReference.NordaVoFileTransferService")]
    public interface NordaVoFileTransferService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoFileTransferService/UploadFile", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoFileTransferService/UploadFileResponse")]
        UploadFileResponse UploadFile(RemoteFileInfo request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://IXVEVO.NordaVo/ManagementConsole/NordaVoFileTransferService/UploadFile", ReplyAction="http://IXVEVO.NordaVo/ManagementConsole/NordaVoFileTransferService/UploadFileResponse")]
        System.Threading.Tasks.Task<UploadFileResponse> UploadFileAsync(RemoteFileInfo request);
    }
}
