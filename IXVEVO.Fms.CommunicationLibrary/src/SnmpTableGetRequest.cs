/*
 * Carries the table OID, as a string, for a table get request.
 */
namespace IXVEVO.Fms.CommunicationLibrary
{
    public class SnmpTableGetRequest
    {
        public string TableObjectId { get; set; }
    }
}
