/*
 * Runs an automatic network discovery for one request GUID by combining whichever discovery
 * methods the constructor options allow with the supplied credentials and OID map, then handing
 * them to the discovery manager. Discover builds the settings and credential list, configures the
 * DiscoveryAgent's discovery instance, subscribes it to core events and starts discovery; from
 * then on devices and completion reach the caller through that agent's event handling rather than
 * through a return value. Cancel sets a flag and asks the manager to stop, so a Cancel arriving
 * before Discover makes Discover report Stopped with a count of zero and release the request slot
 * itself.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.ActiveDirectory;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;

namespace IXVEVO.IndependentDiscovery
{
    internal class AutoDiscoveryAgent : IDiscoveryBase
    {
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(AutoDiscoveryAgent));

        #region GLOBAL_VARIABLES

        /// <summary>
        /// Owns the event bridge to the caller; created in the constructor with the callback object
        /// and slicing count, so it exists before Discover or Cancel use it.
        /// </summary>
        private DiscoveryAgent _discoAgent;
        private string _ldapTree;
        private bool _skipAD;
        private DiscoveryCredentials _creds;
        private int _numberOfRouterHops;
        private Guid _discoGuid;
        private int _threadPoolSize;
        private bool _isOneWattCheckNeeded;
        private bool _enablePCConnectDiscovery;
        /// <summary>
        /// Written by Cancel and read by Discover just before starting; it starts false and is
        /// never reset, so an agent cancelled once stays cancelled.
        /// </summary>
        private bool _canceled;
        private IDictionary<string, OidType> _oidCollection;
        private IEnumerable<string> _hpSupportedDeviceModelCollection;

        /// <summary>
        /// Read at Discover time: true installs ActiveDirectoryComponentMock instead of
        /// ActiveDirectoryComponent, so it must be set before Discover is called.
        /// </summary>
        public bool EnableADMock { get; set; }

        #endregion

        #region PUBLIC_METHODS

        public AutoDiscoveryAgent(Guid discoGuid, string ldapTree, bool skipAd,
            int numberOfRouterHops, DiscoveryCredentials creds, IDiscoveryObject callbackObject, int slicingInfo,
            int threadPoolSize, bool isOneWattCheckNeeded, bool enablePCConnectDiscovery, 
            IDictionary<string, OidType> oidCollection, 
            IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _discoGuid = discoGuid;
            _ldapTree = ldapTree;
            _skipAD = skipAd;
            _numberOfRouterHops = numberOfRouterHops;
            _creds = creds;
            _threadPoolSize = threadPoolSize;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            _enablePCConnectDiscovery = enablePCConnectDiscovery;
            _discoAgent = new DiscoveryAgent(callbackObject, slicingInfo);
            _canceled = false;
            _oidCollection = oidCollection;
            _hpSupportedDeviceModelCollection = hpSupportedDeviceModelCollection;
        }

        #endregion

        #region IDiscoveryBase Members

        public Guid DiscoveryId
        {
            get { return _discoGuid; }
        }

        public DiscoveryAgent Agent
        {
            get { return _discoAgent; }
        }

        public void Discover()
        {
            _tracer.Debug("Discover() - ENTRY");

            DiscoverySettingsCollection settingsCollection = GetDiscoverySettings();

            // create credential list
            CredentialList credList = GetCredentialList(_creds);

            // load the OID map
            IDictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> typeCollection = DiscoveryHelper.ConvertOidCollection(_oidCollection);

            // These options are pushed onto the discovery instance before StartDiscovery so the
            // run uses this request's thread pool size, one-watt check and PC-connect setting.
            _discoAgent.DiscoveryInstance.DiscoveryManager.ThreadPoolSize = _threadPoolSize;
            _discoAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoAgent.DiscoveryInstance.ResolverManager.EnablePCConnectDiscovery = _enablePCConnectDiscovery;

            // Subscribing before StartDiscovery registers the agent for completion and
            // resolved-device events before discovery begins.
            _discoAgent.StartListeningToEvents();
            if (!this.EnableADMock)
            {
                _discoAgent.DiscoveryInstance.SetADComponent(new ActiveDirectoryComponent());
            }
            else
            {
                _discoAgent.DiscoveryInstance.SetADComponent(new ActiveDirectoryComponentMock());
            }

            // If Cancel has already run, discovery is not started at all.
            if (!_canceled)
            {
                // Call network discovery.
                _discoAgent.DiscoveryInstance.DiscoveryManager.StartDiscovery(settingsCollection, _discoGuid, credList, typeCollection, _hpSupportedDeviceModelCollection);
            }
            else
            {
                // Nothing was started, so the completion that OnEvent would normally deliver is
                // produced here: unsubscribe, report Stopped with zero devices, and let
                // MultipleRequestsThreadSafe move on to its next request.
                _tracer.Debug("Discover() - Request was canceled before starting. Cleanup and start next one.");
                _discoAgent.StopListeningToEvents();
                _discoAgent.SendDiscoveryComplete(_discoGuid, DiscoveryResult.Stopped, 0);
                MultipleRequestsThreadSafe.OnComplete(_discoGuid);
            }

            _tracer.Debug("Discover() - EXIT");
        }

        public void Cancel()
        {
            _tracer.Debug("Cancel() - Stopping the auto discovery");

            // The flag is set before StopDiscovery so that a Discover that has not yet reached its
            // check takes the Stopped path instead of starting.
            _canceled = true;
            _discoAgent.DiscoveryInstance.DiscoveryManager.StopDiscovery(_discoGuid);

            _tracer.Debug("Cancel() - Stopped the auto discovery");
        }

        #endregion

        #region PRIVATE_METHODS

        /// <summary>
        /// GetDiscoverySettings
        /// </summary>
        /// <returns>DiscoverySettings</returns>
        private DiscoverySettingsCollection GetDiscoverySettings()
        {
            // create discovery settings

            // add Active Directory discovery boardcast, DiscoverySettingsSlpMulticast, DiscoverySettingsWsDiscovery
            DiscoverySettingsActiveDirectory setAD = null;

            DiscoverySettingsSlpMulticast multicastSetting = null;
            DiscoverySettingsWsDiscovery wsSetting = null;

            DiscoverySettingsCollection discoverySettingsCollection = new DiscoverySettingsCollection();
            // The AD search is added only when not skipped and an LDAP tree is given; a null or
            // empty tree silently leaves it out.
            if (!_skipAD && !string.IsNullOrEmpty(_ldapTree))
            {
                // Choosing to go to AD directly instead of relying on the credentials returned
                // from AD.
                ADSearchContainerCollection containers = new ADSearchContainerCollection();
                SearchScope searchScope = System.DirectoryServices.SearchScope.Subtree;
                // One container that searches the whole subtree under the LDAP tree filter for
                // print queue objects.
                containers.Add(new ADSearchContainer(new ADSearchFilter(_ldapTree), ADClassType.PrintQueue, searchScope));
                setAD = new DiscoverySettingsActiveDirectory(containers, typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID));
                discoverySettingsCollection.Add(setAD);
            }

            // The hop count gates both SLP multicast and WS-Discovery; zero or negative leaves
            // only AD (if any) and broadcast. Example: skipAd false, a tree and 2 hops give four
            // settings (AD, SLP, WS, broadcast); skipAd true with 0 hops gives broadcast alone.
            if (_numberOfRouterHops > 0)
            {
                multicastSetting = new DiscoverySettingsSlpMulticast(typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID), _numberOfRouterHops);
                discoverySettingsCollection.Add(multicastSetting);
                wsSetting = new DiscoverySettingsWsDiscovery(typeof(IXVEVO.Imaging.Wjp.Moabdevice.Client.DeviceID), _numberOfRouterHops, true, false);
                discoverySettingsCollection.Add(wsSetting);
            }
            // Broadcast is added unconditionally, so the returned collection is never empty.
            DiscoverySettingsBroadcast boardcastSetting = new DiscoverySettingsBroadcast();
            discoverySettingsCollection.Add(boardcastSetting);

            return discoverySettingsCollection;
        }

        /// <summary>
        /// Builds credentials in the order AD, SNMPv1, SNMPv3; a null dc yields an empty list
        /// rather than an error.
        /// </summary>
        private CredentialList GetCredentialList(DiscoveryCredentials dc)
        {
            CredentialList credentialList = new CredentialList();

            if (dc != null)
            {
                // The AD credential needs all three of domain, user and password; if any is null
                // or empty it is left out while SNMP credentials are still added.
                if (!string.IsNullOrEmpty(dc.domainName) && !string.IsNullOrEmpty(dc.userName) && !string.IsNullOrEmpty(dc.password))
                {
                    // add ad credentials
                    ActiveDirectoryCredential adCredential = new ActiveDirectoryCredential();
                    adCredential.Domain = dc.domainName;
                    adCredential.DomainUser = dc.userName;
                    adCredential.Password = dc.password;
                    credentialList.Add(adCredential);
                }

                if (dc.snmpV1credentials != null)
                {
                    // add snmp credential	
                    foreach (string read in dc.snmpV1credentials)
                    {
                        // Each SNMPv1 string becomes its own get credential, in list order.
                        SnmpV1GetCredential snmpV1GetCredential = new SnmpV1GetCredential(read);
                        credentialList.Add(snmpV1GetCredential);
                    }
                }
                
                if (dc.snmpV3credentials != null)
                {
                    foreach (SnmpV3Credential snmpV3cred in dc.snmpV3credentials)
                    {
                        // Copies the SNMPv3 fields one to one, converting the two protocol enums
                        // to the SNMP library's types.
                        IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential snmpV3Credential = new IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential(snmpV3cred.userName, snmpV3cred.authPassword, snmpV3cred.privPassword, ConvertSNMPAuthenticationProtocolType(snmpV3cred.snmpV3AuthenticationProtocolType), ConvertSNMPV3PrivacyProtocolType(snmpV3cred.snmpV3PrivacyProtocolType), snmpV3cred.contextstring);
                        credentialList.Add(snmpV3Credential);
                    }
                }
            }

            return credentialList;
        }

        /// <summary>
        /// MD5 and SHA map by name; any other value falls back to MD5.
        /// </summary>
        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType ConvertSNMPAuthenticationProtocolType(SnmpV3AuthenticationProtocolType value)
        {
            switch (value)
            {
                case SnmpV3AuthenticationProtocolType.MD5: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
                case SnmpV3AuthenticationProtocolType.SHA: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.SHA;
                default: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3AuthenticationProtocolType.MD5;
            }
        }

        /// <summary>
        /// DES and AES map by name; any other value falls back to DES.
        /// </summary>
        private IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType ConvertSNMPV3PrivacyProtocolType(SnmpV3PrivacyProtocolType value)
        {
            switch (value)
            {
                case SnmpV3PrivacyProtocolType.DES: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
                case SnmpV3PrivacyProtocolType.AES: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.AES;
                default: return IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3PrivacyProtocolType.DES;
            }
        }
        #endregion

    }
}
