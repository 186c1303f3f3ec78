/*
 * Collects SnmpGetResponse objects for one table, in the order Add is called, and exposes them as
 * an IEnumerable.
 */
using System.Collections.Generic;
using IXVEVO.Fms.CommunicationLibrary.Snmp;

namespace IXVEVO.Fms.CommunicationLibrary
{
    public class SnmpTableGetResponse
    {
        private readonly IList<SnmpGetResponse> responses = new List<SnmpGetResponse>();

        public TableObjectIdentifier TableObjectId { get; set; }

        public IEnumerable<SnmpGetResponse> SnmpGetResponses
        {
            get
            {
                return responses;
            }
        }

        /// <summary>
        /// No null or duplicate check is made.
        /// </summary>
        public void Add(SnmpGetResponse getResponse)
        {
            responses.Add(getResponse);
        }
    }
}
