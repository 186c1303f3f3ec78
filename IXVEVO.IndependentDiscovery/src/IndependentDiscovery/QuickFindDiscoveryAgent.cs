/*
 * Looks up one device by IPv4 address or DNS name with a single QuickFind call and reports the
 * outcome through a DiscoveryAgent created with a slicing of 1. A returned node is reported as
 * Complete with a count of 1 and a null result as Failure with 0, after the request slot is
 * released. Only SNMPv1 credentials are passed, and Cancel does nothing.
 */
using System;
using System.Net;
using IXVEVO.Imaging.Wjp.Discovery.Client;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Moabdevice.Client;

namespace IXVEVO.IndependentDiscovery
{
    internal class QuickFindDiscoveryAgent : IDiscoveryBase
    {
        private Guid _discoveryId;
        private DiscoveryAgent _discoveryAgent;
        private bool _isOneWattCheckNeeded;
        private DiscoveryCredentials _creds;
        private string _address;

        #region IDiscoveryBase Members

        public Guid DiscoveryId
        {
            get { return _discoveryId; }
        }

        public DiscoveryAgent Agent
        {
            get { return _discoveryAgent; }
        }

        public QuickFindDiscoveryAgent(Guid discoveryId, string address, DiscoveryCredentials dc, IDiscoveryObject callbackObj, bool isOneWattCheckNeeded)
        {
            _discoveryId = discoveryId;
            _address = address;
            _creds = dc;
            _isOneWattCheckNeeded = isOneWattCheckNeeded;
            // A slicing of 1 means any resolved-device ticket is passed to the callback on its own
            // rather than batched.
            _discoveryAgent = new DiscoveryAgent(callbackObj, 1);
        }

        public void Discover()
        {
            // create credential list
            CredentialList credList = GetDeviceCredentialList(_creds);

            _discoveryAgent.DiscoveryInstance.SnmpResolver.IsOneWattCheckNeeded = _isOneWattCheckNeeded;
            _discoveryAgent.StartListeningToEvents();

            NetworkNode device = null;
            UriHostNameType hostType = Uri.CheckHostName(_address);
            switch (hostType)
            {
                case UriHostNameType.IPv4:
                    IPAddress ip = IPAddress.Parse(_address);
                    device = _discoveryAgent.DiscoveryInstance.DiscoveryManager.QuickFind(ip, credList, typeof(DeviceID), _discoveryId);
                    break;
                case UriHostNameType.Dns:
                    device = _discoveryAgent.DiscoveryInstance.DiscoveryManager.QuickFind(_address, credList, typeof(DeviceID), _discoveryId);
                    break;
                default:
                    throw new EAPDiscoveryException("Invalid ip address or hostname: " + _address);
            }

            // send complete notification to consumer
            DiscoveryResult result = DiscoveryResult.Complete;
            // The count covers the single address: 1 when QuickFind returned a node, 0 when it
            // returned null.
            int count = 1;
            if (device == null)
            {
                result = DiscoveryResult.Failure;
                count = 0;
            }

            // allow more discoveries to occur
            MultipleRequestsThreadSafe.OnComplete(_discoveryId);

            // fire event
            _discoveryAgent.SendDiscoveryComplete(_discoveryId, result, count);
        }

        public void Cancel()
        {
            // there is no way to cancel a quick find
        }

        /// <summary>
        /// Only SNMPv1 strings become credentials, each as its own get credential; null credentials
        /// or a null list give an empty list.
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
                        IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp.SnmpV1GetCredential snmpV1GetCredential = new SnmpV1GetCredential(read);
                        credentialList.Add(snmpV1GetCredential);
                    }
                }
            }

            return credentialList;
        }

        #endregion
    }
}
