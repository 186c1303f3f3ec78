 /*
  * Plain data holders for registration and credential-callback values: an API key, a path with
  * port, and a single value string.
  */
 namespace IXVEVO.NordaVo.ManagementConsole.Client.Controller
{
    public class RegistrationResponse
    {
        public string ApiKey { get; set; }
    }

    public class CredentialsCallback
    {
        public string  Path { get; set; }
        public int Port { get; set; }
    }

    public class RegKeyResponse
    {
        public string Value { get; set; }
    }

    class JAMRegistrationStatus
    {
    }
}
