// The classes 020 builds from 025's sources keep the Proxy line's namespaces; these usings join
// them with the Connector's own types, both ways.
global using IXVEVO.Fms.Connector.Base;
global using IXVEVO.Fms.Connector.Base.Crypto;
global using IXVEVO.Fms.Proxy;
global using IXVEVO.Fms.Proxy.Common;
global using IXVEVO.Fms.Proxy.Common.Crypto;
