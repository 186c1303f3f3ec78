/*
 * Builds SNMP managers from one shared NetToolWorks manager factory and wraps each in the adapter
 * class for its protocol version (v1, v2c or v3), returning it as ISnmpProtocolManager. The
 * library factory is static, so every instance of this class hands out managers from the same
 * object. Its constructor attaches handlers that log the library's decode errors and general
 * errors as warnings. A v3 manager needs a credential whose algorithms are first translated to the
 * library's values.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.NetToolWorksAdapter
{
    internal class NtwManagerFactory : INtwManagerFactory
    {
        /// <summary>
        /// Static, so this object and its events are shared by all instances of this class, and
        /// each constructor call subscribes to those events.
        /// </summary>
        private static readonly NetToolWorks.Snmp.Management.ManagerFactory ManagerFactory = new NetToolWorks.Snmp.Management.ManagerFactory();
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwManagerFactory));

        public NtwManagerFactory()
        {
            ManagerFactory.DecodeError += ManagerFactoryDecodeError;
            ManagerFactory.Error += ManagerFactoryError;
        }

        public ISnmpProtocolManager GetVersion1Manager(string community, IPEndPoint localEndPoint)
        {
            // Only the v1 path checks the address family, throwing InvalidOperationException for
            // an IPv6 local endpoint before any library manager is created.
            if (IsIPv6(localEndPoint))
            {
                throw new InvalidOperationException("IPv6 is not supported.");
            }
            var v1Manager = ManagerFactory.GetVersion1Manager(community, localEndPoint);
            return new NtwSnmpV1Manager(v1Manager);
        }

        public ISnmpProtocolManager GetVersion2CManager(string community, IPEndPoint localEndPoint)
        {
            var v1Manager = ManagerFactory.GetVersion2CManager(community, localEndPoint);
            return new NtwSnmpV2CManager(v1Manager);
        }

        public ISnmpProtocolManager GetVersion3Manager(SnmpV3Credential v3Credential, IPEndPoint localEndPoint)
        {
            Guard.ArgumentNotNull(v3Credential, "v3Credential");
            // The v3 context carries only the credential's context name; EngineID is set to null
            // here and passed to the library as is.
            var v3Context = new SnmpContextInformation
            {
                Name = v3Credential.Context,
                EngineID = null,
            };
            // The credential's authentication and privacy algorithms are mapped to the library's
            // own enums before the call.
            var v1Manager = ManagerFactory.GetVersion3Manager(
                v3Credential.UserName,
                v3Credential.AuthenticationPassphrase,
                SnmpV3PassphraseAlgorithmConverter.ToNtwSnmpAuthenticationAlgorithm(v3Credential.AuthenticationAlgorithm),
                v3Credential.PrivacyPassphrase,
                SnmpV3PassphraseAlgorithmConverter.ToNtwSnmpPrivacyAlgorithm(v3Credential.PrivacyAlgorithm),
                v3Context,
                localEndPoint);
            return new NtwSnmpV3Manager(v1Manager);
        }

        private static bool IsIPv6(EndPoint localEndPoint)
        {
            return localEndPoint.AddressFamily == AddressFamily.InterNetworkV6;
        }

        /// <summary>
        /// Logs the local endpoint's address from the event args as a warning, together with the
        /// decode exception; nothing is rethrown.
        /// </summary>
        private void ManagerFactoryDecodeError(object sender, DecodeErrorEventArgs eventArgs)
        {
            var decodeError = eventArgs.GetException();
            var endPoint = eventArgs.LocalEndPoint;

            Tracer.WarningMsg("ManagerFactory decode error. Endpoint address: " + endPoint.Address, decodeError);
        }

        private void ManagerFactoryError(object sender, System.IO.ErrorEventArgs eventArgs)
        {
            var error = eventArgs.GetException();
            Tracer.WarningMsg("ManagerFactory error", error);
        }
    }
}
