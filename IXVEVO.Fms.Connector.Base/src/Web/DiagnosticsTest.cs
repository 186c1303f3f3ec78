/*
 * Names the three connector diagnostics tests, numbered 0 to 2 by default.
 */
namespace IXVEVO.Fms.Connector.Base.Web
{
    public enum DiagnosticsTest
    {
        ConfigurationTest,
        ConnectionTest,
        RegistrationTest
    }
}
