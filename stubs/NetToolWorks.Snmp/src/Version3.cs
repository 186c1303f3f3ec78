// Stand-in for the NetToolWorks SNMP library's SNMPv3 (USM) support. This is a plain stand-in:
// it does no SNMPv3 work. A version 3 manager accepts the user's settings and then fails every
// request with SnmpException, as the library reports an error, because real USM (key
// localisation, MD5/SHA authentication, DES/AES privacy, engine discovery) would outgrow its callers.

namespace NetToolWorks.Snmp
{
    public enum SnmpAuthenticationAlgorithm
    {
        MD5,
        SHA,
    }

    public enum SnmpPrivacyAlgorithm
    {
        DES,
        TripleDES,
        AES,
        AES128,
        AES192,
        AES256,
    }

    public class SnmpContextInformation
    {
        public byte[] EngineID { get; set; }

        public string Name { get; set; }
    }
}

namespace NetToolWorks.Snmp.Management
{
    internal class Version3Manager : IManager
    {
        private const string NotSupported = "SNMPv3 is not supported by this SNMP library stand-in";

        public SnmpVariableCollection Get(string host, string[] objectIdentifiers, int timeout) => throw new SnmpException(NotSupported);

        public SnmpVariableCollection Get(string host, string objectIdentifier, int timeout) => throw new SnmpException(NotSupported);

        public SnmpVariableCollection GetNext(string host, string objectIdentifier, int timeout) => throw new SnmpException(NotSupported);

        public SnmpVariableCollection Set(string host, SnmpVariable variable, int timeout) => throw new SnmpException(NotSupported);

        public void Dispose()
        {
        }
    }
}
