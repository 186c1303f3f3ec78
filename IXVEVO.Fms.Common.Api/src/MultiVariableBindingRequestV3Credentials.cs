namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// SNMPv3 user for a variable-binding request; the V2 class has the same fields but uses the V2
    /// enums.
    /// </summary>
    public class MultiVariableBindingRequestV3Credentials
    {
        public string User { get; set; }

        public string AuthPassword { get; set; }

        public snmpV3AuthAlgorithm AuthEncryption { get; set; }

        public string PrivPassword { get; set; }

        public snmpV3PrivAlgorithm PrivEncryption { get; set; }

        public string Context { get; set; }
    }
}
