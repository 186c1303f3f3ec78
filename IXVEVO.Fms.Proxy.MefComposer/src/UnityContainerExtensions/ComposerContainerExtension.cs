/*
 * Registers the proxy's configuration, network, logging, server-communication, signature and
 * certificate-validation services with a Unity container. Unity calls Initialize when the
 * extension is added to a container, and after that each interface resolves to the class mapped
 * here.
 */
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.Common.Logging;
using IXVEVO.Fms.Proxy.ServerComm;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

namespace IXVEVO.Fms.Proxy.MefComposer.UnityContainerExtensions
{
    using Common = IXVEVO.Fms.Common.Api.Proxy;

    public class ComposerContainerExtension : UnityContainerExtension
    {
        #region Methods
        protected override void Initialize()
        {
            // RegisterType with no lifetime manager makes Unity build a new instance on each
            // resolve, while the config file interface always returns the one existing
            // ConfigFile.Instance object. The calls can chain because each returns the container.
            Container.RegisterType<ICloudProxyData, CloudProxyData>()
                .RegisterInstance<IConfigFile>(ConfigFile.Instance)
                .RegisterType<ICloudProxyInfo, CloudProxyInfo>()
                .RegisterType<ILocalNetworkInfo, LocalNetworkInfo>()
                .RegisterType<ICloudProxyAuditLogger, CloudProxyAuditLogger>()
                .RegisterType<ICommunicationAuditLogger, CommunicationAuditLogger>()
                .RegisterType<IServerRestComm, ServerRestComm>()
                .RegisterType<IServerHttpRequest, ServerHttpRequest>()
                .RegisterType<IHttpWebRequestFactory, HttpWebRequestFactory>()
                .RegisterType<IFileSignatureValidator, FileSignatureValidator>()
                .RegisterType<ISetupCertificateValidation, SetupCertificateValidation>()
                .RegisterType<IServerCertificateValidator, ServerCertificateValidator>();
        }
        #endregion
    }
}
