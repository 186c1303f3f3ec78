// The classes 025 builds from 020's sources (LocalNetworkInfo, HttpWebRequestFactory, SetupCertificateValidation,
// FileSignatureValidator, DirectoryInfoWrapper, NativeMethods) keep the Connector's namespace; these usings join them
// with the Proxy line's own types, both ways.
global using IXVEVO.Fms.Connector.Base;
global using IXVEVO.Fms.Connector.Base.Crypto;
global using IXVEVO.Fms.Proxy;
global using IXVEVO.Fms.Proxy.Common;
global using IXVEVO.Fms.Proxy.Common.Crypto;

namespace IXVEVO.Fms.Connector.Base.Crypto
{
}
