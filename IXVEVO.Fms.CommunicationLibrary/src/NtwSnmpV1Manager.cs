namespace IXVEVO.Fms.CommunicationLibrary
{
    using NetToolWorks.Snmp.Management;

    /// <summary>
    /// SNMP version 1 manager: the version 2c manager's get and get-next over a version 1 IManager.
    /// </summary>
    public class NtwSnmpV1Manager : NtwSnmpV2CManager, INtwSnmpProtocolManager
    {
        internal NtwSnmpV1Manager(IManager v1Manager)
            : base(v1Manager)
        {
        }

        public new SnmpVersion VersionType
        {
            get { return SnmpVersion.Version1; }
        }
    }
}
