/*
 * Creates SNMP v1, v2c and v3 managers from one static NetToolWorks ManagerFactory shared by every
 * instance, and wraps each returned IManager in the matching NtwSnmpV1Manager, NtwSnmpV2CManager
 * or NtwSnmpV3Manager. Each constructor call subscribes that instance's handlers to the shared
 * factory's Error and DecodeError events, and those handlers only log a warning through Tracer.
 * Only the v1 path refuses IPv6 local endpoints; v2c and v3 pass the endpoint straight to the
 * library.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IXVEVO.Fms.CommunicationLibrary.Utility;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace IXVEVO.Fms.CommunicationLibrary
{
    internal class NtwManagerFactory : INtwManagerFactory
    {
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(NtwManagerFactory));
        /// <summary>
        /// Static, so all instances, and all managers they create, go through the same library
        /// factory and its events.
        /// </summary>
        private static readonly ManagerFactory ManagerFactory = new ManagerFactory();

        public NtwManagerFactory()
        {
            // Subscribed here rather than statically, so each new instance adds its own pair of
            // handlers to the shared factory.
            ManagerFactory.DecodeError += this.ManagerFactoryDecodeError;
            ManagerFactory.Error += this.ManagerFactoryError;
        }

        public INtwSnmpProtocolManager GetVersion1Manager(string community, IPEndPoint localEndPoint)
        {
            // For example, an endpoint built on IPAddress.IPv6Loopback throws
            // InvalidOperationException here, before the library is called.
            if (IsIPv6(localEndPoint))
            {
                throw new System.InvalidOperationException("IPv6 is not supported.");
            }

            var ntwV1Manager = ManagerFactory.GetVersion1Manager(community, localEndPoint);

            return new NtwSnmpV1Manager(ntwV1Manager);
        }

        public INtwSnmpProtocolManager GetVersion2CManager(string community, IPEndPoint localEndPoint)
        {
            IManager ntwV2cManager = ManagerFactory.GetVersion2CManager(community,  localEndPoint);

            return new NtwSnmpV2CManager(ntwV2cManager);
        }

        public INtwSnmpProtocolManager GetVersion3Manager(SnmpV3Credential v3Credential, IPEndPoint localEndPoint)
        {
            // Checked first because the credential's fields are read while building the library
            // call.
            Guard.ArgumentNotNull(v3Credential, "v3Credential");

            // The algorithms are mapped to the library's enums by
            // SnmpV3PassphraseAlgorithmConverter. The context carries only the credential's
            // Context name, with EngineID left null.
            IManager ntwV3Manager = ManagerFactory.GetVersion3Manager(v3Credential.UserName,
                                                                      v3Credential.AuthenticationPassphrase,
                                                                      SnmpV3PassphraseAlgorithmConverter.ToNtwSnmpAuthenticationAlgorithm(v3Credential.AuthenticationAlgorithm),
                                                                      v3Credential.PrivacyPassphrase,
                                                                      SnmpV3PassphraseAlgorithmConverter.ToNtwSnmpPrivacyAlgorithm(v3Credential.PrivacyAlgorithm),
                                                                      new SnmpContextInformation
                                                                      {
                                                                          EngineID = null,
                                                                          Name = v3Credential.Context
                                                                      },
                                                                      localEndPoint);

            return new NtwSnmpV3Manager(ntwV3Manager);
        }

        private static bool IsIPv6(IPEndPoint localEndPoint)
        {
            // localEndPoint must not be null, since AddressFamily is read without a check.
            if (localEndPoint.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return true;
            }

            return false;
        }

        private void ManagerFactoryError(object sender, System.IO.ErrorEventArgs eventArgs)
        {
            Exception exception = eventArgs.GetException();

            Tracer.WarningMsg("ManagerFactory error", exception);
        }

        private void ManagerFactoryDecodeError(object sender, DecodeErrorEventArgs eventArgs)
        {
            Exception exception = eventArgs.GetException();
            
            IPEndPoint localEndPoint = eventArgs.LocalEndPoint;

            Tracer.WarningMsg("ManagerFactory decode error. Endpoint address: " + localEndPoint.Address, exception);
        }
    }
}
