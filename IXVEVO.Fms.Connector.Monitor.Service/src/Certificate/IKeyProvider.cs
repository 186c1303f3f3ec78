using System.Security.Cryptography;

namespace IXVEVO.Fms.Connector.Monitor.Certificate
{
    public interface IKeyProvider
    {
        /// <summary>
        /// Returns the generated key as plain RSAParameters.
        /// </summary>
        RSAParameters GenerateRsaKeyPair();
    }
}
