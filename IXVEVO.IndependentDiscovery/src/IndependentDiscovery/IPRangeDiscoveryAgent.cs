/*
 * Runs discovery over caller-supplied IP address ranges for one request GUID. Discover wraps every
 * range into a single IP range setting, builds an SNMP-only credential list and the OID map,
 * configures the DiscoveryAgent's discovery instance, subscribes it to core events and starts
 * discovery; devices and completion then reach the caller through that agent's event handling.
 * Cancel sets a flag and stops the run by GUID, so a Cancel that comes first turns Discover into
 * an immediate Stopped report with zero devices. No Active Directory settings, credentials or
 * component are involved.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;

namespace IXVEVO.IndependentDiscovery
{
    internal class IPRangeDiscoveryAgent : IDiscoveryBase
    {
        private static ITracer _tracer = InstrumentationFactory.CreateTracer(typeof(IPRangeDiscoveryAgent));
        private Guid _guidOfOperation;
        private IPRangeCollection _ipRangeCollection;
        private DiscoveryCredentials _deviceCredentials;

        /// <summary>
        /// Created in the constructor with the callback object and slicing count; all results and
        /// completion notices go through it.
        /// </summary>
        private DiscoveryAgent _discoveryAgent;
        private int _threadPoolSize;
        private bool _isOneWattCheckNeeded;
        private bool _enablePCConnectDiscovery;
        private IDictionary<string, OidType> _oidCollection;
        private IEnumerable<string> _hpSupportedDeviceModelCollection;
        /// <summary>
        /// Set only by Cancel and read by Discover just before starting; it starts false and is
        /// never reset.
        /// </summary>
        private bool _canceled;

        #region IDiscoveryBase Members

        public Guid DiscoveryId 
        {
            get { return _guidOfOperation; } 
        }

        public DiscoveryAgent Agent 
        {
            get { return _discoveryAgent; } 
        }

        #endregion

        public IPRangeDiscoveryAgent(Guid disocveryId, IPRangeCollection ipCollection, DiscoveryCredentials dc, IDiscoveryObject callbackObject, int slicingInfo, int threadPoolSize, bool isOneWattCheckNeeded, bool enablePCConnectDiscovery, IDictionary<string, OidType> oidCollection, IEnumerable<string> hpSupportedDeviceModelCollection)
        {
            _guidOfOperation = disocveryId;
            _ipRangeCollection = ipCollection;
            _deviceCredentials = dc;
            _threadPoolSize = threadPoolSize;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            _enablePCConnectDiscovery = enablePCConnectDiscovery;
            _discoveryAgent = new DiscoveryAgent(callbackObject, slicingInfo);
            _oidCollection = oidCollection;
            _hpSupportedDeviceModelCollection = hpSupportedDeviceModelCollection;
        }


        public void Discover()
        {
            _tracer.Debug("Discover() - ENTRY");
            // The collection holds exactly one setting, an IP range setting carrying all requested
            // ranges.
            DiscoverySettingsCollection settings = new DiscoverySettingsCollection();

            //Construct discovery type param
            settings.Add(GetDiscoverySettingsIpRange(_ipRangeCollection));

            // create credential list
            CredentialList credList = GetDeviceCredentialList(_deviceCredentials);

            // load the OID map
            IDictionary<string, IXVEVO.Imaging.Wjp.Sdk.Core.Framework.OidType> typeCollection = DiscoveryHelper.ConvertOidCollection(_oidCollection);

            // Call network discovery
            _discoveryAgent.DiscoveryInstance.DiscoveryManager.ThreadPoolSize = _threadPoolSize;
            _discoveryAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoveryAgent.DiscoveryInstance.ResolverManager.EnablePCConnectDiscovery = _enablePCConnectDiscovery;

            // Subscription precedes StartDiscovery so the agent is registered for completion and
            // resolved-device events before discovery begins.
            _discoveryAgent.StartListeningToEvents();
            // If Cancel has already run, discovery is never started.
            if (!_canceled)
            {
                _discoveryAgent.DiscoveryInstance.DiscoveryManager.StartDiscovery(settings, _guidOfOperation, credList, typeCollection, _hpSupportedDeviceModelCollection);
            }
            else
            {
                // Nothing was started, so the completion normally delivered by OnEvent is produced
                // here: unsubscribe, report Stopped with zero devices, and release the request
                // slot so the next request can start.
                _tracer.Debug("Discover() - Request was canceled before starting. Cleanup and start next one.");
                _discoveryAgent.StopListeningToEvents();
                _discoveryAgent.SendDiscoveryComplete(_guidOfOperation, DiscoveryResult.Stopped, 0);
                MultipleRequestsThreadSafe.OnComplete(_guidOfOperation);
            }

            _tracer.Debug("Discover() - EXIT");
        }

        public void Cancel()
        {
            if (_discoveryAgent != null)
            {
                _tracer.Debug("Cancel() - Stopping the ip range discovery");

                // Set before StopDiscovery so that a Discover that has not yet reached its check
                // takes the Stopped path.
                _canceled = true;
                _discoveryAgent.DiscoveryInstance.DiscoveryManager.StopDiscovery(_guidOfOperation);

                _tracer.Debug("Cancel() - Stopped the ip range discovery");
            }
        }
        
        #region PRIVATE_METHODS

        /// <summary>
        /// Copies each range's start and end address into a new IpRange on one settings object,
        /// keeping input order; for example two ranges give one setting whose IpRanges holds two
        /// entries, and an empty collection gives a setting with no ranges.
        /// </summary>
        private DiscoverySettingsIpRange GetDiscoverySettingsIpRange(IPRangeCollection ipRangeCollection)
        {
            // create discovery settings
            DiscoverySettingsIpRange so = new DiscoverySettingsIpRange();

            foreach (IPRange ipRange in ipRangeCollection)
            {
                IpRange set = new IpRange();
                set.StartAddress = ipRange.StartIpAddress;
                set.EndAddress = ipRange.EndIpAddress;
                so.IpRanges.Add(set);
            }
            return so;
        }

        /// <summary>
        /// Only SNMP credentials are built: each SNMPv1 string becomes a get credential and each
        /// SNMPv3 entry is copied with converted protocols; a null argument or null lists
        /// contribute nothing.
        /// </summary>
        private CredentialList GetDeviceCredentialList(DiscoveryCredentials credentials)
        {
            CredentialList credentialList = new CredentialList();

            if (credentials != null)
            {
                if (credentials.snmpV1credentials != null)
                {
                    // add snmp credential	
                    foreach (string read in credentials.snmpV1credentials)
                    {
                        SnmpV1GetCredential snmpV1GetCredential = new SnmpV1GetCredential(read);
                        credentialList.Add(snmpV1GetCredential);
                    }
                }

                if (credentials.snmpV3credentials != null)
                {
                    foreach (SnmpV3Credential snmpV3cred in credentials.snmpV3credentials)
                    {
                        IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential snmpV3Credential = new IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV3Credential(snmpV3cred.userName, snmpV3cred.authPassword, snmpV3cred.privPassword, ConvertSNMPAuthenticationProtocolType(snmpV3cred.snmpV3AuthenticationProtocolType), ConvertSNMPV3PrivacyProtocolType(snmpV3cred.snmpV3PrivacyProtocolType), snmpV3cred.contextstring);
                        credentialList.Add(snmpV3Credential);
                    }
                }
            }

            return credentialList;
        }

        /// <summary>
        /// MD5 and SHA map by name; anything else falls back to MD5.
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
        /// DES and AES map by name; anything else falls back to DES.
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
