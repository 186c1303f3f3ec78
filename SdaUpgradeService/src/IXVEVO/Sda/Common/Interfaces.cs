/*
 * Contracts for checking an installer package's signature and running it.
 */
namespace IXVEVO.Sda.Common
{
    public interface ISdaSoftwareLoader
    {
        bool VerifyFileSignature(string fileName);
        bool InstallFile(string fileName);
    }

    public interface IMsiVerifier
    {
        bool ValidateFile(string fileName);
    }
}
