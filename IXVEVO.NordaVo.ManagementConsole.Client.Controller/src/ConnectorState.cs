/*
 * Holds a connector's status and version as two settable strings.
 */
namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller 
{ 
    
    public class ConnectorState
    {
        public string Status { get; set; }
        public string Version { get; set; }
    }

}
