namespace IXVEVO.Fms.Common.Api.Proxy
{
    using System.Collections.Generic;

    /// <summary>
    /// A cloud request for several SNMP variables of one device (schema 1), with its credentials.
    /// </summary>
    public class MultiVariableBindingRequest
    {
        public string CommunityName { get; set; }

        public MultiVariableBindingRequestV3Credentials V3Credentials { get; set; }

        public List<VarBindParameter> VarBindParameters { get; set; }
    }
}
