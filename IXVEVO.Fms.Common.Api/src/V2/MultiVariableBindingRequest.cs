namespace IXVEVO.Fms.Common.Api.Proxy.V2
{
    using System.Collections.Generic;

    /// <summary>
    /// A cloud request for SNMP variables and tables of one device (schema 2.0), with its credentials.
    /// </summary>
    public class MultiVariableBindingRequest
    {
        public string CommunityName { get; set; }

        public MultiVariableBindingRequestV3Credentials V3Credentials { get; set; }

        public List<VarBindParameter> VarBindParameters { get; set; }

        public List<TableOidParameter> TableOidParameters { get; set; }
    }
}
